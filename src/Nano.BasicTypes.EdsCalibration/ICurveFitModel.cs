using System.Collections.Generic;

namespace Nano.BasicTypes.EdsCalibration
{
    /// <summary>
    /// A curve fitted to points, or rebuilt from its name and coefficients.
    /// </summary>
    public interface ICurveFitModel
    {
        string ModelDescription { get; }

        double[] Coefficients { get; }

        double R2 { get; }

        double NormalisedMeanDeviation { get; }

        double SqrtMeanDeviation { get; }

        double ComputeValue(double x);

        void StoreModelFitForPoints(IList<double> x, IList<double> y, IList<double> weights = null);
    }
}
