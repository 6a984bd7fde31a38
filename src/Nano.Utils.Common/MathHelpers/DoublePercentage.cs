namespace Nano.Utils.Common.MathHelpers
{
    /// <summary>
    /// Converts a grey level to a percentage from 0 to 100 and back, rounded to the nearest level.
    /// </summary>
    public static class DoublePercentage
    {
        public static double From8Bit(byte value) => value * 100.0 / byte.MaxValue;

        public static byte To8Bit(double percentage) => (byte)System.Math.Round(percentage * byte.MaxValue / 100.0);

        public static double From16Bit(ushort value) => value * 100.0 / ushort.MaxValue;

        public static ushort To16Bit(double percentage) => (ushort)System.Math.Round(percentage * ushort.MaxValue / 100.0);
    }
}
