/*
 * Checks peak fitting in energy windows, element peak search by atomic number and line, energy
 * alignment of a shifted spectrum to reference spectra in both mapping directions, and the
 * equality rules of AtomicNumberLine. Every spectrum comes from MakeSpectrum, so peak positions,
 * widths and shifts are known exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nano.Math.Gaussian;
using Nano.Math.SpectrumAlignment;
using Nano.Utils.Common.QSUtils;
using Rendario.Applications.NanoMineral.BasicTypes;
using Rendario.Applications.NanoMineral.Report.Types;
using Xunit;
using static Nano.Math.SpectrumAlignment.SpectrumAlignmentFactory;
using ElementLine = Nano.Utils.Common.QSUtils.QSElement.XrayEnergy.ElementLine;

namespace Nano.Math.Tests
{
    public class SpectrumTests
    {
        /// <summary>
        /// Fe L-alpha, K-alpha and K-beta, in keV.
        /// </summary>
        private static readonly double[] FePeaksKeV = { 0.705, 6.4, 7.058 };

        /// <summary>
        /// A spectrum of 10 eV channels with peaks of 130 eV FWHM and 1000 counts on a background of 20.
        /// </summary>
        private static EmsSpectrum MakeSpectrum(double[] peaksKeV, double shiftKeV = 0, double beamKeV = 20, double? mnFwhmKeV = 0.13, double keVPerChannel = 0.01)
        {
            // Peak width is fixed at 130 eV FWHM, a sigma of about 0.0552 keV. mnFwhmKeV only sets
            // the value the spectrum reports.
            var sigma = GaussianFit.GetSigma(0.13);
            // Channel c sits at c × keVPerChannel, and shiftKeV moves every peak up by that
            // energy.
            var counts = Enumerable.Range(0, 2048).Select(channel => (long)System.Math.Round(20 + peaksKeV.Sum(
                peak => 1000 * System.Math.Exp(-System.Math.Pow(channel * keVPerChannel - peak - shiftKeV, 2) / (2 * sigma * sigma))))).ToArray();
            return new EmsSpectrum(counts, 0, keVPerChannel, beamKeV, 10, 11, 0, "test", mnFwhmKeV, 0);
        }

        private static VoltageKv Kv(double value) => StronglyTypedDouble<VoltageKv>.Create(value);

        [Fact]
        public void PeakIsFittedInAnEnergyWindow()
        {
            var spectrum = MakeSpectrum(FePeaksKeV);
            var fitter = new SpectrumPeakFitter();
            VoltageKv sigma;
            double gain, r2;
            // The 6.2 to 6.6 keV window holds only the K-alpha peak, so the fitted centre, sigma
            // and R² must match the drawn peak.
            Assert.Equal(6.4, fitter.FitPeak(spectrum, Kv(6.2), Kv(6.6), out sigma, out gain, out r2).Value, 3);
            Assert.Equal(GaussianFit.GetSigma(0.13), sigma.Value, 3);
            Assert.True(r2 > 0.999);
            Assert.Equal(7.058, fitter.FitPeak(spectrum, Kv(6.9), Kv(7.2)).Value, 3);
            Assert.Equal(0.705, SpectrumPeakFinderFactory.FindElementPeak(spectrum, Kv(0.6), Kv(0.8), SpectrumPeakFinderFactory.GaussianFitType.PureGaussian).Mu, 2);

            double mu, fittedSigma;
            // Counts symmetric about x = 3 put the centre at 3.
            fitter.FitPeak(new double[] { 1, 2, 3, 4, 5 }, new double[] { 1, 4, 6, 4, 1 }, out gain, out mu, out fittedSigma, out r2);
            Assert.Equal(3, mu, 6);

            // A 20 eV window spans only about three channels. The failure shows as a null centre,
            // a null sigma and a NaN gain, not as an exception.
            Assert.Null(fitter.FitPeak(spectrum, Kv(6.4), Kv(6.42), out sigma, out gain, out r2));
            Assert.Null(sigma);
            Assert.True(double.IsNaN(gain));
        }

        [Fact]
        public void ElementPeaksAreFoundAtTheirLineEnergies()
        {
            var spectrum = MakeSpectrum(new[] { 6.4 });
            Assert.Equal(6.4, SpectrumPeakFinderFactory.FindElementPeak(spectrum, 26, ElementLine.A).Mu, 2);

            var peaks = SpectrumPeakFinderFactory.FindAllElementPeaks(spectrum, new[] { 26 }, new HashSet<ElementLine> { ElementLine.A });
            Assert.Equal(new AtomicNumberLine(26, ElementLine.A), peaks.Keys.Single());
            Assert.Equal(6.4, peaks.Values.Single().Mu, 2);
        }

        [Fact]
        public void ElementPeakSearchSkipsLinesOutOfReachAndNeedsTheMnFwhm()
        {
            Assert.True(double.IsNaN(QSPeriodicTable.GetElement(14).Energy.GetEnergies(ElementLine.L).DefaultValue));

            // B K-alpha lies below 0.2 keV, Fe K-alpha and K-beta above 7 kV / 1.2, and Si has no L line
            var peaks = SpectrumPeakFinderFactory.FindAllElementPeaks(MakeSpectrum(FePeaksKeV, beamKeV: 7), new[] { 5, 14, 26 });
            // With a 7 kV beam the limit is 7 / 1.2 ≈ 5.83 keV, so Fe keeps only its 0.705 keV L
            // line.
            Assert.Contains(new AtomicNumberLine(26, ElementLine.L), peaks.Keys);
            Assert.Empty(peaks.Keys.Intersect(new[] { new AtomicNumberLine(5, ElementLine.A), new AtomicNumberLine(14, ElementLine.L), new AtomicNumberLine(26, ElementLine.A), new AtomicNumberLine(26, ElementLine.B) }));

            // Searching by element needs the spectrum's Mn FWHM, and without it the search is
            // rejected.
            Assert.Throws<ArgumentException>(() => SpectrumPeakFinderFactory.FindElementPeak(MakeSpectrum(FePeaksKeV, mnFwhmKeV: null), 26, ElementLine.A));
        }

        [Fact]
        public void SpectrumIsAlignedToTheReferenceElementsInBothOrderings()
        {
            ISpectrum reference = MakeSpectrum(FePeaksKeV);
            // The 0.05 keV shift is five 10 eV channels.
            ISpectrum shifted = MakeSpectrum(FePeaksKeV, 0.05);
            var references = new Dictionary<int, ISpectrum> { { 26, reference } };

            // MineralToElements maps the shifted spectrum onto the reference, bringing K-alpha
            // back to 6.4 keV.
            var mineralToElements = ComputeSpectrumEnergyAlignment(references, shifted, new[] { 26 }, SpectrumChannelMapOrdering.MineralToElements);
            Assert.Equal(6.4, SpectrumPeakFinderFactory.FindElementPeak(mineralToElements.ResampleSpectrum(shifted), 26, ElementLine.A).Mu, 2);

            // ElementsToMineral maps the other way. Its deviation is the five-channel shift, and
            // resampling the reference carries its K-alpha to 6.45 keV, the shifted position.
            var elementsToMineral = ComputeSpectrumEnergyAlignment(references, (ISpectrumForClassification<long>)shifted, new[] { 26 }, SpectrumChannelMapOrdering.ElementsToMineral);
            Assert.Equal(5, elementsToMineral.MaximumChannelOrderingDeviation, 0);
            var aligned = elementsToMineral.ResampleSpectrum((ISpectrumForClassification<long>)reference);
            Assert.Equal(6.45, SpectrumPeakFinderFactory.FindElementPeak(aligned, 26, ElementLine.A).Mu, 2);

            // A spectrum with 5 eV channels does not match the map and is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => elementsToMineral.ResampleSpectrum((ISpectrum)MakeSpectrum(FePeaksKeV, keVPerChannel: 0.005)));
        }

        [Fact]
        public void ElementLinesAreEqualByAtomicNumberAndLine()
        {
            var feA = new AtomicNumberLine(26, ElementLine.A);
            var sameFeA = new AtomicNumberLine(26, ElementLine.A);
            var feB = new AtomicNumberLine(26, ElementLine.B);

            // Equality depends only on atomic number and line, and null is not equal.
            Assert.True(feA.Equals(sameFeA) && feA.Equals((object)sameFeA) && feA == sameFeA && feA != feB);
            Assert.False(feA.Equals(feB) || feA.Equals(null) || feA == null);
            Assert.Equal(feA.GetHashCode(), sameFeA.GetHashCode());
            // AtomicNumberLine is also an equality comparer. Any instance, here feB, can compare
            // or hash two others and can serve as a HashSet's comparer.
            Assert.True(feB.Equals(feA, sameFeA));
            Assert.False(feB.Equals(feA, new AtomicNumberLine(25, ElementLine.A)));
            Assert.Equal(feA.GetHashCode(), feB.GetHashCode(sameFeA));
            Assert.Single(new HashSet<AtomicNumberLine>(new[] { feA, sameFeA }, feB));
            // ToString gives the element symbol and the line's enum name.
            Assert.Equal("Fe : A", feA.ToString());
        }
    }
}
