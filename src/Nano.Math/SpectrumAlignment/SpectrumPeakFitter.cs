/*
 * Implements IPeakFit. Window fits go through SpectrumPeakFinderFactory with a Gaussian plus
 * straight line and return keV values, while raw x/y data go straight to a pure Gaussian fit.
 */
namespace Nano.Math.SpectrumAlignment
{
	using System.Collections.Generic;
	using System.Linq;

	using Rendario.Applications.NanoMineral.BasicTypes;
	using Rendario.Applications.NanoMineral.Report.Types;

	using Nano.Math.Gaussian;
	using Nano.SpectrumProcessing.Types;

	public sealed class SpectrumPeakFitter : IPeakFit
	{
		public SpectrumPeakFitter()
		{
			MaximumRatio = 0.5;
		}

		public double MaximumRatio { get; }

		public VoltageKv FitPeak(ISpectrum spectrum, VoltageKv lowRange, VoltageKv highRange)
		{
			return this.FitPeak(spectrum, lowRange, highRange, out _, out _, out _);
		}

		/// <summary>
		/// Returns the peak centre in keV; standardDeviation is Sigma, gain is the scaled area A,
		/// and rSquaredError is the fit's R2.
		/// </summary>
		public VoltageKv FitPeak(ISpectrum spectrum, VoltageKv lowRange, VoltageKv highRange, out VoltageKv standardDeviation, out double gain, out double rSquaredError)
		{
			GaussianParameters gaussianParameters = SpectrumPeakFinderFactory.FindElementPeak(spectrum, lowRange, highRange, SpectrumPeakFinderFactory.GaussianFitType.GaussianPlusStraightLine);
			// On failure the centre and deviation are null, the gain is NaN and R2 is 0.
			if (gaussianParameters == null)
			{
				standardDeviation = null;
				gain = double.NaN;
				rSquaredError = 0;

				return null;
			}

			standardDeviation = StronglyTypedDouble<VoltageKv>.Create(gaussianParameters.Sigma);
			gain = gaussianParameters.A;
			rSquaredError = gaussianParameters.R2;

			return StronglyTypedDouble<VoltageKv>.Create(gaussianParameters.Mu);
		}

		/// <summary>
		/// No unit conversion happens here, so results stay in the units of x. On failure the
		/// parameters are NaN and R2 is 0.
		/// </summary>
		public void FitPeak(IList<double> x, IList<double> y, out double gain, out double mu, out double sigma, out double r2SquarredError)
		{
			GaussianParameters result;
			if (!GaussianFit.FitGaussianToPeak(y.ToArray(), x.ToArray(), out result))
			{
				gain = mu = sigma = double.NaN;
				r2SquarredError = 0;
				return;
			}

			sigma = result.Sigma;
			gain = result.A;
			r2SquarredError = result.R2;
			mu = result.Mu;
		}
	}
}
