/*
 * Fits curves to x/y data and wraps the resulting coefficients in model objects. Each Compute
 * method checks its inputs, turns missing or empty weights into ones, and gets coefficients from a
 * MathNet fit or a QR least-squares solve. It then passes those coefficients with the same x and y
 * to a model constructor, which records fit statistics against those points. CreateModel instead
 * rebuilds a model from a stored class name and coefficients.
 */
namespace Nano.Math.CurveFitting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Nano.BasicTypes.EdsCalibration;
    using MathNet.Numerics;

    public sealed class CurveFitFactory : ICurveFitFactory
    {
        /// <summary>
        /// Matches the name exactly against the three model class names, and any other name,
        /// including null, returns null. With x left null the model skips computing its fit
        /// statistics.
        /// </summary>
        public static ICurveFitModel CreateModel(string modelName, double[] coefficients, double[] x = null, double[] y = null)
        {
            if (modelName == nameof(PolynomialCurveFit))
            {
                return new PolynomialCurveFit(coefficients, x, y);
            }

            if (modelName == nameof(SqrtCurve))
            {
                return new SqrtCurve(coefficients, x, y);
            }

            if (modelName == nameof(PowerLawCurveFitModel))
            {
                return new PowerLawCurveFitModel(coefficients, x, y);
            }

            return  null; 
        }

        /// <summary>
        /// Throw if the input parameter is invalid
        /// </summary>
        /// <param name="x">The x values</param>
        /// <param name="y">The y values</param>
        /// <param name="weights">The weights if required</param>
        private static void ThrowIfParametersAreInvalid(IList<double> x, IList<double> y, IList<double> weights)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x), "The x bins cannot be null");
            } 

            if (y == null)
            {
                throw new ArgumentNullException(nameof(y), "The y observations cannot be null");
            }

            if (x.Count != y.Count)
            {
                throw new ArgumentException(string.Format("The number of x and y observations ({0} vs {1}) must be the same.", x.Count, y.Count), nameof(x));
            }

            if (x.Count == 0)
            {
                throw new ArgumentOutOfRangeException("You need to have more than 0 elements in the list");
            }

            // A null or empty weight list is allowed and is later replaced by ones; only a
            // non-empty list of the wrong length is rejected.
            if (weights != null && weights.Count > 0 && weights.Count  != x.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("The number of weights ({0}) must be the same as the number of observations ({1})", weights.Count, x.Count));
            }
        }

        private static double[] CreateWeightsIfNeeded(IList<double> weights, IList<double> x)
        {
            if (weights == null || weights.Count == 0)
            {
                 return Enumerable.Repeat(1.0, x.Count).ToArray();
            }

            return weights.ToArray();
        }

        public PolynomialCurveFit ComputePolynomialFitToXY(double[] x, double[] y, int polynomialOrder, double[] weights = null)
        {
            ThrowIfParametersAreInvalid(x, y, weights);
            weights = CreateWeightsIfNeeded(weights, x);

            // Coefficients come back in ascending power with the constant term first, the order
            // PolynomialCurveFit.ComputeValue evaluates them in; the model's statistics below are
            // computed without the weights.
            var coeffs = Fit.PolynomialWeighted(x, y, weights, polynomialOrder);
            return new PolynomialCurveFit(coeffs, x, y);
        }

        public PowerLawCurveFitModel ComputePowerLawFitToXY(double[] x, double[] y)
        {
            ThrowIfParametersAreInvalid(x, y, null);

            // Fit.Power returns (a, b) for y = a·x^b, stored as [a, b] to match
            // PowerLawCurveFitModel.ComputeValue.
            var coeffs = Fit.Power(x, y);
            return new PowerLawCurveFitModel(new double[] { coeffs.Item1, coeffs.Item2 }, x, y);
        }

        public SqrtCurve ComputeSqrtLeastSquaresFit(IList<double> x, IList<double> y, IList<double> weights = null)
        {
            ThrowIfParametersAreInvalid(x, y, weights);
            weights = CreateWeightsIfNeeded(weights, x);

            // The check runs on the filled-in weights, so it only matters for lists the caller
            // supplied; a zero weight removes that point's influence on the solve.
            if (weights.Any(o => o < 0))
            {
                throw new ArgumentOutOfRangeException("The weights must be 0 or greater - you cannot use negative weights");
            }
            else if (x.Count <3)
            {
                // Three unknowns need at least three rows for the least-squares system to be
                // determined.
                throw new ArgumentException("You need at least 3 points - you suppliued " + x.Count);
            }

            var matrix  = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(x.Count, 3);
            var vector  = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(y.Count);

            // Each row and its target are multiplied by the square root of the weight, so each
            // squared residual is scaled by the weight itself; for w = 4 the row x, √x, 1 and y
            // are all doubled. A negative x puts NaN in the √x column.
            for (int i=0; i< x.Count; i++)
            {
                var rootWeight = Math.Sqrt(weights[i]);
                matrix[i, 0] = x[i] * rootWeight;
                matrix[i, 1] = Math.Sqrt(x[i]) * rootWeight;
                matrix[i, 2] = rootWeight;
                vector[i] = y[i] * rootWeight;
            }

            // The three coefficients come out in column order, matching the a·x + b·√x + c form of
            // SqrtCurve.ComputeValue.
            var coeffs = MathNet.Numerics.LinearRegression.MultipleRegression.QR(matrix, vector);

            return new SqrtCurve(coeffs.ToArray(), x, y);
        }

    }
}
