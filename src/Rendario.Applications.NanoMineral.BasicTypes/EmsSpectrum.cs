/*
 * Holds one spectrum's channel counts together with its calibration and acquisition values, all
 * fixed at construction. It converts between energy and channel with the linear mapping channel =
 * energy / EnergyPerChannelKeV + ZeroPeakChannelOffset.
 */
using System;
using System.Collections.Generic;

namespace Rendario.Applications.NanoMineral.BasicTypes
{
    public class EmsSpectrum : ISpectrum, ISpectrumForClassification<long>
    {
        public EmsSpectrum(
            long[] channelCounts,
            int zeroPeakChannelOffset,
            double energyPerChannelKeV,
            double beamKeV,
            double liveTime,
            double realTime,
            int id,
            string name,
            double? mnFWHMKv,
            double zeroPeakEnergyOffsetKeV)
        {
            ChannelCounts = channelCounts;
            ZeroPeakChannelOffset = zeroPeakChannelOffset;
            EnergyPerChannelKeV = energyPerChannelKeV;
            BeamKeV = beamKeV;
            LiveTime = liveTime;
            RealTime = realTime;
            MnFWHMKv = mnFWHMKv;
            ZeroPeakEnergyOffsetKeV = zeroPeakEnergyOffsetKeV;
        }

        public IReadOnlyList<long> ChannelCounts { get; }

        public int ZeroPeakChannelOffset { get; }

        public double EnergyPerChannelKeV { get; }

        public double BeamKeV { get; }

        public double LiveTime { get; }

        public double RealTime { get; }

        public double? MnFWHMKv { get; }

        public double? ZeroPeakEnergyOffsetKeV { get; }

        /// <summary>
        /// The channel nearest to an energy, within the spectrum.
        /// </summary>
        public int GetNearestChannel(double energyKeV)
        {
            // Math.Round rounds halves to even by default. For example, 6.4 keV at 0.01 keV per
            // channel with offset 0 gives channel 640.
            var channel = (int)Math.Round(energyKeV / EnergyPerChannelKeV + ZeroPeakChannelOffset);
            // Clamps to 0..Count - 1, so energies past either end map to the first or last
            // channel: 30 keV gives 3000, which becomes 2047 for 2048 channels. An empty count
            // list yields -1.
            return Math.Min(Math.Max(channel, 0), ChannelCounts.Count - 1);
        }

        public double GetChannelEnergyKv(double channel)
        {
            // The inverse mapping, with no rounding or clamping, so fractional or out-of-range
            // channels are allowed; channel 640 gives 6.4 keV.
            return (channel - ZeroPeakChannelOffset) * EnergyPerChannelKeV;
        }

        public ISpectrum AsISpectrum()
        {
            return this;
        }
    }
}
