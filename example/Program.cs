using System;
using System.Linq;
using Nano.Math.CurveFitting;
using Nano.Math.SpectrumAlignment;
using Rendario.Applications.NanoMineral.BasicTypes;

// A least-squares fit of a few points
double[] x = { 1, 2, 3, 4, 5 };
double[] y = { 3.1, 4.9, 7.2, 8.8, 11.1 };
var line = new CurveFitFactory().ComputePolynomialFitToXY(x, y, 1);
Console.WriteLine($"y = {line.Coefficients[0]:F3} + {line.Coefficients[1]:F3} x, R² = {line.R2:F4}");

// A spectrum of 2048 channels of 10 eV, with the Si K-alpha and the Fe L-alpha, K-alpha and K-beta peaks on a flat background
double sigmaKeV = 0.055;
var peakHeights = new[] { (keV: 1.74, counts: 500.0), (keV: 0.705, counts: 200.0), (keV: 6.4, counts: 1000.0), (keV: 7.058, counts: 150.0) };
long[] counts = Enumerable.Range(0, 2048)
    .Select(channel => channel * 0.01)
    .Select(energy => (long)Math.Round(20 + peakHeights.Sum(peak => peak.counts * Math.Exp(-Math.Pow(energy - peak.keV, 2) / (2 * sigmaKeV * sigmaKeV)))))
    .ToArray();
var spectrum = new EmsSpectrum(counts, 0, 0.01, 20, 60, 62, 0, "Si and Fe", 0.13, 0);

foreach (var peak in SpectrumPeakFinderFactory.FindAllElementPeaks(spectrum, new[] { 14, 26 }))
{
    Console.WriteLine($"{peak.Key}: {peak.Value}");
}
