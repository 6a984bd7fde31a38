/*
 * Fits Gaussian peaks in a spectrum, either over a caller-given energy window or around an
 * element's tabulated X-ray line. The fit works in channel units and converts the result back to
 * keV. FindAllElementPeaks runs the line-based fit for each requested atomic number and line kind
 * whose energy lies in a plausible range. It collects the fits that succeed, keyed by atomic
 * number and line.
 */
namespace Nano.Math.SpectrumAlignment
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Rendario.Applications.NanoMineral.BasicTypes;
	using Rendario.Applications.NanoMineral.Report.Types;

	using Nano.Math.Gaussian;
	using Nano.Utils.Common;
	using Nano.Utils.Common.QSUtils;
	using static Nano.Utils.Common.QSUtils.QSElement.XrayEnergy;

	public class SpectrumPeakFinderFactory
	{
		public enum GaussianFitType
		{
			PureGaussian,
			GaussianPlusStraightLine
		}

		public static GaussianParameters FindElementPeak(ISpectrum spectrum, VoltageKv lowRange, VoltageKv highRange, GaussianFitType fitType)
		{
			// Window width in channels, rounded up; 1.0 to 1.5 keV at 0.01 keV per channel gives
			// 50 points, starting at the channel nearest lowRange.
			int numPoints = (int)System.Math.Ceiling(((highRange - lowRange) / spectrum.EnergyPerChannelKeV).Value);
			double[] x = new double[numPoints];
			double[] y = new double[numPoints];
			// Windows of two or fewer channels return null instead of being fitted.
			if (numPoints <= 2)
			{
				return null;
			}

			int startingChannel = spectrum.GetNearestChannel(lowRange.Value);
			for (int i = 0; i < x.Length; i++)
			{
				int index = startingChannel + i;
				long channelCount = spectrum.ChannelCounts[index];

				x[i] = index;
				y[i] = channelCount;
			}

			GaussianParameters result;
			switch (fitType)
			{
				case GaussianFitType.PureGaussian:
					{
						if (!GaussianFit.FitGaussianToPeak(y, x, out result))
						{
							return null;
						}
					}

					break;

				case GaussianFitType.GaussianPlusStraightLine:
					{
						if (!GaussianFit.FitGaussianPolynomialToPeak(y, x, out result, out _, out _))
						{
							return null;
						}
					}

					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(fitType));
			}

			// Mu goes from channel to energy. Sigma and A scale by keV per channel because A is
			// the area under the normalized curve, which grows with the x-axis unit.
			result.Mu = spectrum.GetChannelEnergyKv(result.Mu);
			result.Sigma *= spectrum.EnergyPerChannelKeV;
			result.A *= spectrum.EnergyPerChannelKeV;
			return result;
		}

		public static GaussianParameters FindElementPeak(ISpectrum spectrum, int atomicNumber, ElementLine elementLine)
		{
			if (!spectrum.MnFWHMKv.HasValue)
			{
				throw new ArgumentException("The spectrum must have the Mn FWHM metadata populated");
			}

			double centerEnergyKev = QSPeriodicTable.GetElement(atomicNumber).Energy.GetEnergies(elementLine).DefaultValue / 1000.0;
			// The window is 1.1 times the Mn FWHM wide and centred on the line; a 0.13 keV FWHM at
			// 0.01 keV per channel gives 0.143 keV, so 15 samples.
			double spectrometerResolution = 1.1 * spectrum.MnFWHMKv.Value;
			
			int numPoints = (int)Math.Ceiling(spectrometerResolution / spectrum.EnergyPerChannelKeV);
			double[] x = new double[numPoints];
			double[] y = new double[numPoints];

			for (int i = 0; i < x.Length; i++)
			{
				double energy = centerEnergyKev - (spectrometerResolution / 2) + i * spectrum.EnergyPerChannelKeV;
				int index = spectrum.GetNearestChannel(energy);
				long channelCount = spectrum.ChannelCounts[index];

				x[i] = index;
				y[i] = channelCount;
			}

			GaussianParameters result;

			// This overload always fits a Gaussian plus a straight line.
			if (!GaussianFit.FitGaussianPolynomialToPeak(y, x, out result, out _, out _))
			{
				return null;
			}

			result.Mu = spectrum.GetChannelEnergyKv(result.Mu);
			result.Sigma *= spectrum.EnergyPerChannelKeV;
			result.A *= spectrum.EnergyPerChannelKeV;
			return result;
		}

		public static Dictionary<AtomicNumberLine, GaussianParameters> FindAllElementPeaks(
			ISpectrum spectrum,
			IEnumerable<int> allAtomicNumbers,
			ISet<ElementLine> elementLinesToFind = null)
		{
			if (elementLinesToFind == null)
			{
				// By default the A, B and L lines are searched.
				elementLinesToFind = new HashSet<ElementLine> { ElementLine.A, ElementLine.B, ElementLine.L };
			}

			// The upper bound is the lower of the beam energy divided by 1.2 and the energy just
			// past the last channel; a 20 keV beam gives about 16.7 keV.
			double largestEnergyWithAChance = Math.Min(
				spectrum.BeamKeV / 1.2,
				spectrum.GetChannelEnergyKv(spectrum.ChannelCounts.Count));

			var result = new Dictionary<AtomicNumberLine, GaussianParameters>();

			foreach (int atomicNumber in allAtomicNumbers)
			{
				QSElement element = QSPeriodicTable.GetElement(atomicNumber);
				foreach (ElementLine lineKind in EnumExtensions.GetValues<ElementLine>())
				{
					if (elementLinesToFind.Contains(lineKind))
					{
						ILine xrayLine = element.Energy.GetEnergies(lineKind);

						// NaN marks a line that has no tabulated energy for this element.
						if (!double.IsNaN(xrayLine.DefaultValue))
						{
							double energyKev = xrayLine.DefaultValue / 1000.0;
							if (energyKev < 0.2 || energyKev > largestEnergyWithAChance)
							{
								// there is likely no spectral signal here - no point in searching
								continue;
							}

							// Throws if the spectrum lacks Mn FWHM metadata; a failed fit returns
							// null and is left out of the result.
							GaussianParameters peakParams = FindElementPeak(spectrum, atomicNumber, lineKind);
							if (peakParams != null)
							{
								result[new AtomicNumberLine(atomicNumber, lineKind)] = peakParams;
							}
						}
					}
				}
			}

			return result;
		}
	}
}
