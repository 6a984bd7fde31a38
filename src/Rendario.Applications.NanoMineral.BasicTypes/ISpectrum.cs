/*
 * Declares what spectrum consumers read: counts, calibration, beam and timing values, and the two
 * conversions between energy and channel. ISpectrumForClassification gives a way to reach that
 * view.
 */
using System.Collections.Generic;

namespace Rendario.Applications.NanoMineral.BasicTypes
{
    /// <summary>
    /// An X-ray spectrum: counts per channel, where channel = energyKeV / EnergyPerChannelKeV + ZeroPeakChannelOffset.
    /// </summary>
    public interface ISpectrum
    {
        IReadOnlyList<long> ChannelCounts { get; }

        double EnergyPerChannelKeV { get; }

        int ZeroPeakChannelOffset { get; }

        double? ZeroPeakEnergyOffsetKeV { get; }

        double BeamKeV { get; }

        double LiveTime { get; }

        double RealTime { get; }

        double? MnFWHMKv { get; }

        /// <summary>
        /// EmsSpectrum rounds and clamps the result to a valid index.
        /// </summary>
        int GetNearestChannel(double energyKeV);

        double GetChannelEnergyKv(double channel);
    }

    public interface ISpectrumForClassification<T>
    {
        ISpectrum AsISpectrum();
    }
}
