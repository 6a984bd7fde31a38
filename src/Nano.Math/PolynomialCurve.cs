/*
 * Fits a least-squares polynomial once, at construction, and keeps its coefficients so that later
 * evaluations reuse them.
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;

namespace Nano.Math
{

    public class PolynomialCurve
    {
        private readonly double[] _x;
        private readonly double[] _y;
        private readonly double[] _polynomial;
        public PolynomialCurve(double[] x, double[] y, int polynomialOrder)
        {
            if (x.Length != y.Length)
            {
                throw new ArgumentException(string.Format("X and Y must have the same length - you supplied {0} and {1}", x.Length, y.Length));
            }

            if (x.Length < 2)
            {
                throw new ArgumentException("You must supply 2 or more points to fit a curve");
            }

            // The order must be below the number of points: four points allow an order of at most
            // 3. Negative orders are not checked here.
            if (polynomialOrder >= x.Length)
            {
                throw new ArgumentException(string.Format("The polynomial order ({0}) must be in the range 2-{1}", polynomialOrder, x.Length -1 ), "polynomialOrder");
            }


            _x = x;
            _y = y;

            // Fit.Polynomial returns the coefficients lowest power first, solved by QR
            // decomposition. Polynomial.Evaluate reads them in that same order.
            _polynomial = Fit.Polynomial(_x, _y, polynomialOrder, DirectRegressionMethod.QR);
  
        }

        public double Evaluate(double input)
        {
            return MathNet.Numerics.Polynomial.Evaluate(input, _polynomial);
        }


    }
}
