using System;
using System.Collections.Generic;

namespace Nano.Utils.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Every value of the enum T.
        /// </summary>
        public static IEnumerable<T> GetValues<T>() where T : struct, Enum
        {
            return (T[])Enum.GetValues(typeof(T));
        }
    }
}
