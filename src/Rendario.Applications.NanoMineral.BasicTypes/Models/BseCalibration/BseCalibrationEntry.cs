/*
 * Pairs a BSE percentage measured on a standard with that standard's calibrated percentage. Each
 * entry keeps a reference to its BseCalibrationStandard, so the calibrated value comes from the
 * standard and several entries can share one standard.
 */
namespace Rendario.Applications.NanoMineral.BasicTypes.Models.BseCalibration
{
    public interface IBseCalibrationEntry
    {
        double MeasuredBsePercent { get; }

        double CalibratedBsePercent { get; }
    }

    /// <summary>
    /// A BSE standard and its known, calibrated BSE percentage.
    /// </summary>
    public class BseCalibrationStandard
    {
        public BseCalibrationStandard(double calibratedBsePercent)
        {
            CalibratedBsePercent = calibratedBsePercent;
        }

        public double CalibratedBsePercent { get; }
    }

    /// <summary>
    /// The BSE percentage measured on a standard.
    /// </summary>
    public class BseCalibrationEntry : IBseCalibrationEntry
    {
        public BseCalibrationEntry(BseCalibrationStandard reference, double measuredBsePercent)
        {
            Reference = reference;
            MeasuredBsePercent = measuredBsePercent;
        }

        public BseCalibrationStandard Reference { get; }

        public double MeasuredBsePercent { get; }

        /// <summary>
        /// Read through Reference on every access, so a null standard fails here with a
        /// NullReferenceException and not in the constructor.
        /// </summary>
        public double CalibratedBsePercent => Reference.CalibratedBsePercent;
    }
}
