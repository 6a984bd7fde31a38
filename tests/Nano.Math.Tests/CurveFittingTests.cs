/*
 * Exercises the least-squares fits (polynomial, power law and a square-root model), their rebuild
 * from a stored name and coefficients, and the RANSAC fits under each scoring metric. Rounded
 * trims results to six places so whole coefficient arrays can be compared exactly.
 */
using System;
using System.Linq;
using Nano.Math.CurveFitting;
using Xunit;

namespace Nano.Math.Tests
{
    public class CurveFittingTests
    {
        private static readonly double[] X = { 1, 2, 3, 4 };

        private static double[] Rounded(double[] values) => values.Select(v => System.Math.Round(v, 6)).ToArray();

        [Fact]
        public void LeastSquaresFitsGiveCoefficientsDeviationsAndPredictedValues()
        {
            var factory = new CurveFitFactory();

            // The zero weight leaves y = 1 + 2x through the first three points, with coefficients
            // in ascending power. R2 is the squared correlation of all four y with the
            // predictions, 53² / (20 × 176.75) = 0.794625, so the zero-weight point still counts.
            // The mean absolute residual is 11/4, and the mean square root of the absolute
            // residuals is √11/4.
            var line = factory.ComputePolynomialFitToXY(X, new double[] { 3, 5, 7, 20 }, 1, new double[] { 1, 1, 1, 0 });
            Assert.Equal(new double[] { 1, 2 }, Rounded(line.Coefficients));
            Assert.Equal(new double[] { 3, 5, 7, 9 }, Rounded(line.Ypredicted));
            Assert.Equal(0.794625, line.R2, 6);
            Assert.Equal(2.75, line.NormalisedMeanDeviation, 9);
            Assert.Equal(System.Math.Sqrt(11) / 4, line.SqrtMeanDeviation, 6);

            // Power-law coefficients are the factor, then the exponent. Square-root coefficients
            // are for x, then √x, then the constant.
            var power = factory.ComputePowerLawFitToXY(X, X.Select(v => 2 * System.Math.Pow(v, 1.5)).ToArray());
            Assert.Equal(new double[] { 2, 1.5 }, Rounded(power.Coefficients));

            var sqrt = factory.ComputeSqrtLeastSquaresFit(X, X.Select(v => v + 2 * System.Math.Sqrt(v) + 3).ToArray());
            Assert.Equal(new double[] { 1, 2, 3 }, Rounded(sqrt.Coefficients));
            Assert.Equal(1, sqrt.R2, 9);
        }

        [Fact]
        public void LeastSquaresFitsRejectBadInput()
        {
            var factory = new CurveFitFactory();
            Assert.Throws<ArgumentNullException>(() => factory.ComputePolynomialFitToXY(null, X, 1));
            Assert.Throws<ArgumentNullException>(() => factory.ComputePowerLawFitToXY(X, null));
            // Each of these is rejected: unequal lengths, no points, a negative weight, and two
            // points for the three-coefficient square-root model.
            Assert.Throws<ArgumentException>(() => factory.ComputePolynomialFitToXY(X, new double[] { 1, 2 }, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.ComputePolynomialFitToXY(new double[0], new double[0], 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.ComputeSqrtLeastSquaresFit(X, X, new double[] { 1, -1, 1, 1 }));
            Assert.Throws<ArgumentException>(() => factory.ComputeSqrtLeastSquaresFit(new double[] { 1, 2 }, new double[] { 1, 2 }));
        }

        [Fact]
        public void ModelIsRebuiltFromItsNameAndCoefficients()
        {
            var sqrt = CurveFitFactory.CreateModel(nameof(SqrtCurve), new double[] { 1, 2, 3 });
            Assert.Equal(nameof(SqrtCurve), sqrt.ModelDescription);
            // Worked: 1·4 + 2·√4 + 3 = 11.
            Assert.Equal(11, sqrt.ComputeValue(4), 9);

            // Given points, the rebuilt line also measures its deviations from them: residuals 0,
            // 0, 0 and 1 give 0.25.
            var line = CurveFitFactory.CreateModel(nameof(PolynomialCurveFit), new double[] { 1, 2 }, X, new double[] { 3, 5, 7, 10 });
            Assert.Equal(9, line.ComputeValue(4), 9);
            Assert.Equal(0.25, line.NormalisedMeanDeviation, 9);

            Assert.Equal(8, CurveFitFactory.CreateModel(nameof(PowerLawCurveFitModel), new double[] { 1, 3 }).ComputeValue(2), 9);
            // An unknown model name gives null rather than an exception.
            Assert.Null(CurveFitFactory.CreateModel("Spline", new double[] { 1 }));
        }

        [Fact]
        public void RansacFitsIgnoreAnOutlierOrMaximiseR2()
        {
            var x = Enumerable.Range(1, 20).Select(i => (double)i).ToArray();
            var parabola = x.Select(v => v * v + 2 * v + 1).ToArray();
            var sqrt = x.Select(v => v + 2 * System.Math.Sqrt(v) + 3).ToArray();
            // Index 10 is x = 11, where the true values are 144 and about 20.63. The outlier 100
            // is placed in both series.
            parabola[10] = sqrt[10] = 100;
            var ransac = new RansacCurveFitFactory(new CurveFitFactory());
            // One RansacCurveFitFactory is reused, and its ScoringMetric is set before each pair
            // of fits, so every entry holds the fits made under its own metric.
            var fits = Enum.GetValues(typeof(RansacCurveFitFactory.FitScoreMetric)).Cast<RansacCurveFitFactory.FitScoreMetric>().ToDictionary(m => m, m =>
            {
                ransac.ScoringMetric = m;
                return Tuple.Create(ransac.ComputeRansacFitPolynomial(x, parabola, 100, 4, 2), ransac.ComputeRansacFitSqrt(x, sqrt, 100, 4));
            });

            foreach (var metric in new[] { RansacCurveFitFactory.FitScoreMetric.Linear, RansacCurveFitFactory.FitScoreMetric.Sqrt })
            {
                Assert.Equal(new double[] { 1, 2, 1 }, Rounded(fits[metric].Item1.Coefficients));
                Assert.Equal(new double[] { 1, 2, 3 }, Rounded(fits[metric].Item2.Coefficients));
            }

            // R2 counts every point, the outlier included. So the metric that maximises R2 beats
            // the exact parabola that ignores the outlier.
            var bestR2 = fits[RansacCurveFitFactory.FitScoreMetric.OneMinusRSquared];
            Assert.All(fits.Values, o => Assert.True(bestR2.Item1.R2 >= o.Item1.R2 && bestR2.Item2.R2 >= o.Item2.R2));
            Assert.True(bestR2.Item1.R2 > fits[RansacCurveFitFactory.FitScoreMetric.Sqrt].Item1.R2);
        }

        [Fact]
        public void RansacRejectsMorePointsThanGiven()
        {
            var ransac = new RansacCurveFitFactory(new CurveFitFactory());
            // Asking for five points from four is rejected.
            Assert.Throws<ArgumentException>(() => ransac.ComputeRansacFitPolynomial(X, X, 100, 5, 1));
        }
    }
}
