/*
 * Declares mapping of a measured BSE value to a calibrated one, at 8-bit and 16-bit width.
 */
namespace Nano.MathLib
{
    public interface IBseCalibrationCurve
    {
        byte GetCalibratedBse8Bit(byte measuredBse);
        ushort GetCalibratedBse16Bit(ushort measuredBse);
    }
}
