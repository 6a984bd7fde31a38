/*
 * Builds a SpectrumChannelMap that warps a spectrum's channels so its element peaks line up with
 * peaks fitted in per-element reference spectra. A first map comes from one peak match. The loop
 * then resamples the original spectrum through the running map, matches peaks again and folds the
 * residual map into the running one. The enum picks whether reference peaks act as the source and
 * spectrum peaks as the destination, or the reverse.
 */
namespace Nano.Math.SpectrumAlignment
{
	using System.Collections.Generic;

	using Rendario.Applications.NanoMineral.BasicTypes;

	public static class SpectrumAlignmentFactory
	{
		public enum SpectrumChannelMapOrdering
		{
			ElementsToMineral,
			MineralToElements,
		}

		public static SpectrumChannelMap ComputeSpectrumEnergyAlignment<T>(
			IDictionary<int, T> referenceElements,
			ISpectrum toBeAlignedToReference,
			IEnumerable<int> allAtomicNumbers,
			SpectrumChannelMapOrdering channelOrderingCalculation)
			where T : ISpectrum
		{
			const double Convegence = 1e-9;

			const int NumIterations = 100;
			SpectrumChannelMap totalChannelMap = ComputeSpectrumEnergyAlignmentImpl(referenceElements, toBeAlignedToReference, allAtomicNumbers, channelOrderingCalculation);
			// The first map's distance from identity is the bar that each later correction must
			// not exceed.
			double minimumErrorSoFar = totalChannelMap.MaximumChannelOrderingDeviation;
			for (int i = 0; i < NumIterations; i++)
			{
				// Each pass resamples the original spectrum with the accumulated map, not the
				// previous output, so corrections add up in one place.
				ISpectrum updated = totalChannelMap.ResampleSpectrum(toBeAlignedToReference);

				SpectrumChannelMap updatedChannelMap = ComputeSpectrumEnergyAlignmentImpl(referenceElements, updated, allAtomicNumbers, channelOrderingCalculation);
				// The loop stops when the residual is below 1e-9 or larger than the best so far. A
				// worse residual is dropped before AddDelta, and 100 passes cap the loop.
				if (updatedChannelMap.MaximumChannelOrderingDeviation < Convegence
				    || updatedChannelMap.MaximumChannelOrderingDeviation > minimumErrorSoFar)
				{
					break;
				}

				minimumErrorSoFar = updatedChannelMap.MaximumChannelOrderingDeviation;
				totalChannelMap.AddDelta(updatedChannelMap);
			}

			return totalChannelMap;
		}

		private static SpectrumChannelMap ComputeSpectrumEnergyAlignmentImpl<T>(
			IDictionary<int, T> referenceElements,
			ISpectrum toBeAlignedToReference,
			IEnumerable<int> allAtomicNumbers,
			SpectrumChannelMapOrdering channelOrderingCalculation)
			where T : ISpectrum
		{
			Dictionary<AtomicNumberLine, Gaussian.GaussianParameters> referenceCatalog = null;
			foreach (int atomicNumber in allAtomicNumbers)
			{
				T referenceElement;
				// Each reference spectrum is searched only for its own element's lines, and atomic
				// numbers without a reference contribute nothing.
				if (referenceElements.TryGetValue(atomicNumber, out referenceElement))
				{
					Dictionary<AtomicNumberLine, Gaussian.GaussianParameters> elementPeak =
						SpectrumPeakFinderFactory.FindAllElementPeaks(referenceElement, new[] { atomicNumber });

					referenceCatalog = Nano.Utils.Common.Collections.DictionaryExtension.AddThisDictionaryToTheRunningAggregate(elementPeak, referenceCatalog);
				}
			}

			Dictionary<AtomicNumberLine, Gaussian.GaussianParameters> spectrumPeaks =
				SpectrumPeakFinderFactory.FindAllElementPeaks(toBeAlignedToReference, allAtomicNumbers);

			Dictionary<AtomicNumberLine, Gaussian.GaussianParameters> srcPeaks;
			Dictionary<AtomicNumberLine, Gaussian.GaussianParameters> dstPeaks;
			// MineralToElements makes the reference peaks the source and the spectrum peaks the
			// destination; any other value swaps them.
			if(channelOrderingCalculation == SpectrumChannelMapOrdering.MineralToElements)
			{
				srcPeaks = referenceCatalog;
				dstPeaks = spectrumPeaks;
			}
			else
			{
				srcPeaks = spectrumPeaks;
				dstPeaks = referenceCatalog;
			}
			
			// The map uses the aligned spectrum's calibration and channel count, which
			// ResampleSpectrum later requires to match exactly.
			return new SpectrumChannelMap(
				srcPeaks,
				dstPeaks,
				toBeAlignedToReference.EnergyPerChannelKeV,
				toBeAlignedToReference.ZeroPeakChannelOffset,
				toBeAlignedToReference.ChannelCounts.Count);
		}

		public static SpectrumChannelMap ComputeSpectrumEnergyAlignment<T>(
			IDictionary<int, T> referenceElements,
			ISpectrumForClassification<long> toBeAlignedToReference,
			IEnumerable<int> allAtomicNumbers,
			SpectrumChannelMapOrdering channelOrderingCalculation)
			where T : ISpectrum
		{
			return ComputeSpectrumEnergyAlignment(referenceElements, toBeAlignedToReference.AsISpectrum(), allAtomicNumbers, channelOrderingCalculation);
		}
	}
}
