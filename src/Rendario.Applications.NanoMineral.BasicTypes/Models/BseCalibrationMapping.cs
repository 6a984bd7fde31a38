namespace Rendario.Applications.NanoMineral.BasicTypes.Models
{
    /// <summary>
    /// A measured BSE percentage and the percentage it calibrates to.
    /// </summary>
    public class BseCalibrationMapping
    {
        public BseCalibrationMapping(double measuredBsePercent, double calibratedBsePercent)
        {
            MeasuredBsePercent = measuredBsePercent;
            CalibratedBsePercent = calibratedBsePercent;
        }

        public double MeasuredBsePercent { get; }

        public double CalibratedBsePercent { get; }
    }
}
