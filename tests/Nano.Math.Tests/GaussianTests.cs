/*
 * Checks the Gaussian peak fits, with and without a linear background, and the conversion between
 * FWHM and sigma. It uses 21 points from 0 to 10 in steps of 0.5.
 */
using System;
using System.Linq;
using Nano.Math.Gaussian;
using Xunit;

namespace Nano.Math.Tests
{
    public class GaussianTests
    {
        private static readonly double[] X = Enumerable.Range(0, 21).Select(i => i * 0.5).ToArray();

        [Fact]
        public void GaussianIsFittedToAPeakWithOrWithoutABackgroundLine()
        {
            GaussianParameters peak;
            Assert.True(GaussianFit.FitGaussianToPeak(X.Select(x => Gaussian.Gaussian.Value(x, 100, 5, 1)).ToArray(), X, out peak));
            Assert.Equal(100, peak.A, 3);
            Assert.Equal(5, peak.Mu, 3);
            Assert.Equal(1, peak.Sigma, 3);
            Assert.Equal(1, peak.R2, 6);

            double gradient, offset;
            // ValueWithPolynomial takes the offset before the gradient, while the fit's out
            // parameters give the gradient first.
            var y = X.Select(x => Gaussian.Gaussian.ValueWithPolynomial(x, 100, 4, 1.2, 2, 0.5)).ToArray();
            Assert.True(GaussianFit.FitGaussianPolynomialToPeak(y, X, out peak, out gradient, out offset));
            Assert.Equal(4, peak.Mu, 3);
            Assert.Equal(1.2, peak.Sigma, 3);
            Assert.Equal(0.5, gradient, 3);
            Assert.Equal(2, offset, 3);

            // A peak on a steep background: the fit returns the best parameters it measured, a peak and not a dip
            y = X.Select(x => Gaussian.Gaussian.ValueWithPolynomial(x, 100, 3, 2, 10, 2)).ToArray();
            // An offset of 10 and a gradient of 2 make the background rise by 20 across the range.
            // The test only asks for a positive amplitude and for summed absolute residuals under
            // a fifth of the summed counts.
            Assert.True(GaussianFit.FitGaussianPolynomialToPeak(y, X, out peak, out gradient, out offset));
            Assert.True(peak.A > 0);
            Assert.True(X.Select((x, i) => System.Math.Abs(y[i] - Gaussian.Gaussian.ValueWithPolynomial(x, peak.A, peak.Mu, peak.Sigma, offset, gradient))).Sum() < y.Sum() / 5);

            // FWHM is 2√(2 ln 2) ≈ 2.35482 times sigma, and GetSigma inverts it.
            Assert.Equal(2.354820, GaussianFit.GetFwHm(1), 6);
            Assert.Equal(1, GaussianFit.GetSigma(2.354820045), 6);
        }

        [Fact]
        public void GaussianFitRejectsTooFewOrUnpairedPoints()
        {
            GaussianParameters peak;
            // A single point is out of range, and three counts against two positions are rejected
            // as unpaired.
            Assert.Throws<ArgumentOutOfRangeException>(() => GaussianFit.FitGaussianToPeak(new double[] { 1 }, new double[] { 1 }, out peak));
            Assert.Throws<ArgumentException>(() => GaussianFit.FitGaussianToPeak(new double[] { 1, 2, 1 }, new double[] { 1, 2 }, out peak));
        }
    }
}
