using System.Collections.Generic;

namespace Nano.Utils.Common.Collections
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// Add the entries of a dictionary to a running aggregate, starting a new aggregate when there is none yet.
        /// </summary>
        /// <returns>The aggregate, holding the entries of both</returns>
        public static Dictionary<TKey, TValue> AddThisDictionaryToTheRunningAggregate<TKey, TValue>(Dictionary<TKey, TValue> dictionaryToAdd, Dictionary<TKey, TValue> runningAggregate)
        {
            if (runningAggregate == null)
            {
                runningAggregate = new Dictionary<TKey, TValue>();
            }

            foreach (var entry in dictionaryToAdd)
            {
                runningAggregate[entry.Key] = entry.Value;
            }

            return runningAggregate;
        }
    }
}
