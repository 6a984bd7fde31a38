/*
 * Declares square-root and polynomial fits driven by an iteration count and a minimum number of
 * points per fit, and exposes an ICurveFitFactory through a read-only property.
 */
using System.Collections.Generic;

namespace Nano.Math.CurveFitting
{
    public interface IRansacCurveFitFactory
    {
        ICurveFitFactory CurveFitFactory { get; }

        SqrtCurve ComputeRansacFitSqrt(IList<double> x, IList<double> y, int iterations, int minimumNumberOfPointsToFit, 
            IList<double> weights = null);

        PolynomialCurveFit ComputeRansacFitPolynomial(IList<double> x, IList<double> y, int iterations, int minimumNumberOfPointsToFit, 
            int polynomialOrder, IList<double> weights = null);
    }
}
