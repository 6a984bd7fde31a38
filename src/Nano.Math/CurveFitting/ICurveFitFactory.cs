/*
 * Declares fits of square-root, power-law and polynomial curves to paired x and y samples; only
 * the square-root and polynomial fits take optional weights, defaulting to null.
 */
using System.Collections.Generic;

namespace Nano.Math.CurveFitting
{
    public interface ICurveFitFactory
    {
        SqrtCurve ComputeSqrtLeastSquaresFit(IList<double> x, IList<double> y, IList<double> weights = null);

        PowerLawCurveFitModel ComputePowerLawFitToXY(double[] x, double[] y);

        PolynomialCurveFit ComputePolynomialFitToXY(double[] x, double[] y, int polynomialOrder, double[] weights = null);
    }
}
