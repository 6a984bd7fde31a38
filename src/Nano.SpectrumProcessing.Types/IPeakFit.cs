using System.Collections.Generic;
using Rendario.Applications.NanoMineral.BasicTypes;
using Rendario.Applications.NanoMineral.Report.Types;

namespace Nano.SpectrumProcessing.Types
{
    /// <summary>
    /// Fits a peak in an energy window of a spectrum, or in x and y values.
    /// </summary>
    public interface IPeakFit
    {
        double MaximumRatio { get; }

        VoltageKv FitPeak(ISpectrum spectrum, VoltageKv lowRange, VoltageKv highRange);

        VoltageKv FitPeak(ISpectrum spectrum, VoltageKv lowRange, VoltageKv highRange, out VoltageKv standardDeviation, out double gain, out double rSquaredError);

        void FitPeak(IList<double> x, IList<double> y, out double gain, out double mu, out double sigma, out double r2SquarredError);
    }
}
