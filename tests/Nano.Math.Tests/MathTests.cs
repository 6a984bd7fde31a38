/*
 * Covers the pixel-to-stage quad transform, polynomial curve evaluation, and the series
 * statistics: mean removal, correlation, R2, mean deviations and Spearman rank correlation.
 */
using System;
using System.Linq;
using Nano.Utils.Common.Geometry;
using Xunit;

namespace Nano.Math.Tests
{
    public class MathTests
    {
        private static PointDouble Point(double x, double y) => new PointDouble { X = x, Y = y };

        [Fact]
        public void PixelIsTransformedToStageCoordinates()
        {
            // The pixel quad is a trapezoid, 100 wide at the top and 60 at the bottom, mapped onto
            // a 10 by 5 stage rectangle.
            var pixels = new QuadDouble { TopLeft = Point(0, 0), TopRight = Point(100, 0), BottomRight = Point(80, 50), BottomLeft = Point(20, 50) };
            var stage = new QuadDouble { TopLeft = Point(0, 0), TopRight = Point(10, 0), BottomRight = Point(10, 5), BottomLeft = Point(0, 5) };
            var transform = new QuadToQuadTransformHelper(pixels, stage);

            var corner = transform.GetRectStageCoordinateFromPixelCoordinate(Point(80, 50));
            Assert.Equal(10, corner.X, 9);
            Assert.Equal(5, corner.Y, 9);
            var point = transform.GetRectStageCoordinateFromPixelCoordinate(Point(50, 25));
            Assert.Equal(5, point.X, 9);
            // A bilinear blend would put pixel row 25 at stage y 2.5. The expected 1.875 is what a
            // projective map through the four corners gives.
            Assert.Equal(1.875, point.Y, 9);
        }

        [Fact]
        public void PolynomialCurveEvaluatesItsFit()
        {
            // The points lie on x² + 1, so the order-2 fit gives 17 at x = 4.
            Assert.Equal(17, new PolynomialCurve(new double[] { 0, 1, 2, 3 }, new double[] { 1, 2, 5, 10 }, 2).Evaluate(4), 9);

            Assert.Throws<ArgumentException>(() => new PolynomialCurve(new double[] { 0, 1 }, new double[] { 1 }, 1));
            // A single point is rejected even at order 0, and so are two points for order 2.
            Assert.Throws<ArgumentException>(() => new PolynomialCurve(new double[] { 0 }, new double[] { 1 }, 0));
            Assert.Throws<ArgumentException>(() => new PolynomialCurve(new double[] { 0, 1 }, new double[] { 1, 2 }, 2));
        }

        [Fact]
        public void StatisticsCompareTwoSeries()
        {
            Assert.Equal(new double[] { -1, 0, 1 }, new double[] { 1, 2, 3 }.RemoveAverage());
            Assert.Equal(-1, new double[] { 1, 2, 3 }.CorrelationCoefficient(new double[] { 6, 4, 2 }), 9);
            // R2 is the squared correlation: 3² / (2 × 42/9) = 0.964286. The sqrt deviation is the
            // mean of the square roots of the absolute differences: (1 + 0 + 2) / 3.
            Assert.Equal(0.964286, new double[] { 1, 2, 3 }.CalculateR2(new double[] { 1, 2, 4 }), 6);
            Assert.Equal(1, new double[] { 1, 2, 3 }.ComputeAverageSumOfAbsoluteDifferences(new double[] { 2, 2, 5 }), 9);
            Assert.Equal(1, new double[] { 1, 2, 3 }.CalculateAverageSqrtDeviation(new double[] { 2, 2, 7 }), 9);
            // Worked: rank differences 0, 1 and 1 give 1 - 6·2 / (3·8) = 0.5. With ties, the twos
            // share rank 2.5, and differences -0.5, 0 and 0.5 give 1 - 6·0.5 / 24 = 0.875.
            Assert.Equal(0.5, MathFunctions.ComputeSpearmanRankCorrelation(new double[] { 1, 2, 3 }, new double[] { 1, 3, 2 }), 9);
            Assert.Equal(0.875, MathFunctions.ComputeSpearmanRankCorrelation(new double[] { 2, 1, 2 }, new double[] { 3, 1, 2 }), 9);
            Assert.Equal(-1, MathFunctions.ComputeSpearmanRankCorrelation(Enumerable.Range(0, 2000).Select(i => (double)i).ToArray(), Enumerable.Range(0, 2000).Select(i => -(double)i).ToArray()), 9);

            var constant = new double[] { 5, 5, 5 };
            // Against a series with no spread, the rank correlation must equal whatever the
            // Pearson coefficient returns.
            Assert.Equal(MathFunctions.ComputeSpearmanRankCorrelation(new double[] { 1, 2, 3 }, constant), new double[] { 1, 2, 3 }.CorrelationCoefficient(constant), 9);
        }

        [Fact]
        public void StatisticsRejectSeriesOfDifferentLengths()
        {
            double[] three = { 1, 2, 3 }, two = { 1, 2 };
            Assert.Throws<ArgumentException>(() => three.CorrelationCoefficient(two));
            Assert.Throws<ArgumentException>(() => three.ComputeAverageSumOfAbsoluteDifferences(two));
            Assert.Throws<ArgumentException>(() => three.CalculateAverageSqrtDeviation(two));
            Assert.Throws<ArgumentException>(() => MathFunctions.ComputeSpearmanRankCorrelation(three, two));
        }
    }
}
