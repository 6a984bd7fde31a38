/*
 * Maps each output channel i to a fractional input channel ChannelOrdering[i], so resampling a
 * spectrum moves its peaks onto another spectrum's peaks. The constructor keeps only lines found
 * on both sides and turns peak energies into channel positions. It links matched positions
 * piecewise linearly, with constant shifts before the first and after the last peak.
 * ResampleSpectrum reads counts at those positions through a cubic spline.
 * MaximumChannelOrderingDeviation measures how far the map is from identity, and AddDelta
 * refreshes it when it folds in a correction.
 */
namespace Nano.Math.SpectrumAlignment
{
	using System.Collections.Generic;
	using System.Linq;

	using Rendario.Applications.NanoMineral.BasicTypes;

	/// <summary>
	/// Defines a mapping between two spectra to align them by energy. This affects both the offset and resolution of one spectrum
	/// to be consistent with the other one.
	/// </summary>
	public sealed class SpectrumChannelMap
	{
		/// <summary>
		/// Gets a dictionary of the Peak energies parameters per atomic number
		/// </summary>
		public IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> SourcePeakEnergy { get; }

		public IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> DestinationPeakEnergy { get; }

		public double[] SourcePeakChannels { get; }

		public double[] DestinationPeakChannels { get; }

		public double ChannelResolutionKv { get; }

		public int ZeroPeakChannelOffset { get; }

		public double[] ChannelOrdering { get; }

		public double MaximumChannelOrderingDeviation { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SpectrumChannelMap"/> class.
		/// </summary>
		public SpectrumChannelMap(
			IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> sourcePeakEnergy,
			IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> destinationPeakEnergy,
			double channelResolutionKv,
			int zeroPeakChannelOffset,
			int numChannels)
		{
			// Intersecting the keys both ways gives both sides the same set of lines, so the two
			// channel arrays have equal length.
			this.SourcePeakEnergy = this.StorePeakEnergy(sourcePeakEnergy, destinationPeakEnergy);
			this.DestinationPeakEnergy = this.StorePeakEnergy(destinationPeakEnergy, sourcePeakEnergy);
			this.ChannelResolutionKv = channelResolutionKv;
			this.ZeroPeakChannelOffset = zeroPeakChannelOffset;
			
			// Both sides are converted with the aligned spectrum's resolution and zero offset, and
			// each is sorted by its own energy, so peaks pair up by rank, not by key.
			this.SourcePeakChannels = this.ComputeChannelPositions(this.SourcePeakEnergy);
			this.DestinationPeakChannels = this.ComputeChannelPositions(this.DestinationPeakEnergy);
			
			this.ChannelOrdering = this.ComputeChannelResamplingToAlignPeaks(numChannels, this.SourcePeakChannels, this.DestinationPeakChannels);
			this.MaximumChannelOrderingDeviation = ComputeMaximumDeviation(this.ChannelOrdering);
		}

		/// <summary>
		/// Returns the largest |ChannelOrdering[i] - i|; for [0.5, 1, 2.2] the deviations are 0.5,
		/// 0 and 0.2, giving 0.5. An empty array gives 0.
		/// </summary>
		private static double ComputeMaximumDeviation(double[] channelOrdering)
		{
			double maxDeviation = 0;
			for (int i = 0; i < channelOrdering.Length; i++)
			{
				double delta = System.Math.Abs(channelOrdering[i] - i);
				maxDeviation = System.Math.Max(maxDeviation, delta);
			}

			return maxDeviation;
		}

		/// <summary>
		/// Adds the other map's offset from identity to each entry in place; for example, 100.5
		/// here and 101.2 there give 101.7. The other map must have at least as many channels.
		/// </summary>
		internal void AddDelta(SpectrumChannelMap updatedChannelMap)
		{
			for (int i = 0; i < this.ChannelOrdering.Length; i++)
			{
				double delta = updatedChannelMap.ChannelOrdering[i] - i;
				this.ChannelOrdering[i] += delta;
			}

			this.MaximumChannelOrderingDeviation = ComputeMaximumDeviation(this.ChannelOrdering);
		}

		/// <summary>
		/// Resamples a spectrum so that its peaks line up with another spectrum.
		/// </summary>
		/// <param name="spectrum">The spectrum to resample.</param>
		/// <returns>The resampled spectrum.</returns>
		public ISpectrum ResampleSpectrum(ISpectrum spectrum)
		{
			// Exact double comparison against the construction values, since the ordering is
			// indexed in that channel grid.
			if (spectrum.EnergyPerChannelKeV != this.ChannelResolutionKv || spectrum.ZeroPeakChannelOffset != this.ZeroPeakChannelOffset)
			{
				throw new System.ArgumentOutOfRangeException(
					"spectrum",
					"The spectrum being interpolated needs to have the same channel resolution and zero peak that this was constructed with");
			}

			double[] originalChannels = spectrum.ChannelCounts.Select(i => (double)i).ToArray();
			// Natural cubic spline through (channel index, count) pairs, so fractional positions
			// get smoothly interpolated counts.
			var interpolator = MathNet.Numerics.Interpolation.CubicSpline.InterpolateNaturalSorted(Enumerable.Range(0, originalChannels.Length).Select(o => (double)o).ToArray(), originalChannels);

			long[] outputChannels = new long[originalChannels.Length];

			for (int i = 0; i < originalChannels.Length; i++)
			{
				double warpedChannel = this.ChannelOrdering[i];

				double value = interpolator.Interpolate(warpedChannel);
				// Rounded to whole counts and clamped at zero, since the spline can dip below
				// zero.
				value = System.Math.Max(0, System.Math.Round(value));
				outputChannels[i] = (long)value;
			}

			// Calibration and timing are copied from the input, and a missing zero-peak energy
			// offset becomes 0.
			return new EmsSpectrum(
				outputChannels,
				spectrum.ZeroPeakChannelOffset,
				spectrum.EnergyPerChannelKeV,
				spectrum.BeamKeV,
				spectrum.LiveTime,
				spectrum.RealTime,
				0,
				string.Empty,
				spectrum.MnFWHMKv,
				spectrum.ZeroPeakEnergyOffsetKeV.GetValueOrDefault());
		}

		public ISpectrum ResampleSpectrum(ISpectrumForClassification<long> src)
		{
			return this.ResampleSpectrum(src.AsISpectrum());
		}

		private double[] ComputeChannelResamplingToAlignPeaks(int numChannels, double[] sourcePeakChannels, double[] destinationPeakChannels)
		{
			double[] newChannelOrdering = new double[numChannels];
			// Without peaks on either side, the map is the identity.
			if (!sourcePeakChannels.Any() || !destinationPeakChannels.Any())
			{
				for (int i = 0; i < numChannels; i++)
				{
					newChannelOrdering[i] = i;
				}

				return newChannelOrdering;
			}

			if (sourcePeakChannels.Length != destinationPeakChannels.Length)
			{
				throw new System.ArgumentException("The source and destination arrays must be the same length");
			}

			// Channels before the first source peak shift by that peak's offset; for example,
			// peaks at 100 and 102 map channel 40 to 42.
			double offsetDelta = destinationPeakChannels[0] - sourcePeakChannels[0];
			for (int i = 0; i < System.Math.Round(sourcePeakChannels[0]); i++)
			{
				newChannelOrdering[i] = newChannelOrdering[i] + i + offsetDelta;
			}

			// Between consecutive source peaks, channels from round(x1) up to but not including
			// round(x2) follow the line through the two matched pairs; source 100→102 and 200→204
			// map channel 150 to 153.
			for (int i = 0; i < sourcePeakChannels.Length - 1; i++)
			{
				double x1 = sourcePeakChannels[i];
				double y1 = destinationPeakChannels[i];
				double x2 = sourcePeakChannels[i + 1];
				double y2 = destinationPeakChannels[i + 1];

				var mapping = SpectrumChannelMap.FitStraightLine(x1, y1, x2, y2);
				for (int channel = (int)System.Math.Round(x1); channel < System.Math.Round(x2); channel++)
				{
					newChannelOrdering[channel] = mapping.Evaluate(channel);
				}
			}

			// From the last source peak to the end, the last peak's offset is applied as a
			// constant shift.
			double lastOffsetDelta = destinationPeakChannels.Last() - sourcePeakChannels.Last();
			for (int i = (int)System.Math.Round(sourcePeakChannels.Last()); i < numChannels; i++)
			{
				newChannelOrdering[i] = i + lastOffsetDelta;
			}

			return newChannelOrdering;
		}

		/// <summary>
		/// Channel position is Mu divided by keV per channel plus the zero-peak offset; 6.4 keV at
		/// 0.01 keV per channel with offset 10 gives 650. Positions come out in ascending energy
		/// order.
		/// </summary>
		private double[] ComputeChannelPositions(IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> peakEnergy)
		{
			return peakEnergy.OrderBy(kvp => kvp.Value.Mu).Select(o => o.Value.Mu / this.ChannelResolutionKv + this.ZeroPeakChannelOffset).ToArray();
		}

		/// <summary>
		/// Copies only the entries whose line also appears in the other dictionary.
		/// </summary>
		private IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> StorePeakEnergy(
			IDictionary<AtomicNumberLine, Gaussian.GaussianParameters> peakEnergy,
			IDictionary<AtomicNumberLine,Gaussian.GaussianParameters> otherPeakEnergy)
		{
			return peakEnergy.Where(kvp => otherPeakEnergy.ContainsKey(kvp.Key))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		}
		
		private static PolynomialCurve FitStraightLine(double x1, double y1, double x2, double y2)
		{
			return new PolynomialCurve(new[] { x1, x2 }, new double[] { y1, y2 }, 1);
		}
	}
}
