/*
 * Curve models hold fitted coefficients, evaluate the curve at a point and keep goodness-of-fit
 * figures for a set of points. The abstract base checks and stores the coefficients. When x is
 * supplied, it predicts y at every x through the derived class's ComputeValue and derives R², mean
 * absolute deviation and square-root deviation from weighted observed and predicted values. The
 * three sealed models differ only in their formula and in the coefficient count they accept, which
 * they check after the base constructor has already run.
 */
namespace Nano.Math.CurveFitting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Nano.BasicTypes.EdsCalibration;

    public abstract class CurveFitModelBase : ICurveFitModel
    {
        public abstract string ModelDescription { get; }

        protected CurveFitModelBase(double[] modelCoefficients, IList<double> x, IList<double> y)
        {
            if (modelCoefficients == null)
            {
                throw new ArgumentNullException(nameof(modelCoefficients), "Must be non null");
            }

            // Coefficients must be set before StoreModelFitForPoints, because that call evaluates
            // the derived ComputeValue, which reads them.
            this.Coefficients = modelCoefficients;
            if (x != null)
            {
                StoreModelFitForPoints(x, y);
            }
        }

        /// <summary>
        /// Store the data required to evaluate the curve as it was fit against passed in data.
        /// </summary>
        /// <param name="x">The X bins</param>
        /// <param name="y">The observed values for bins</param>
        /// <param name="weights">The weights assigns to the fit. If no weights are passed then 1 is set for the weight.</param>
        public void StoreModelFitForPoints(IList<double> x, IList<double> y, IList<double> weights = null)
        {
            if (weights == null || weights.Count == 0)
            {
                weights = Enumerable.Repeat(1.0, x.Count).ToArray();
            }

            // Predictions are unweighted and are stored that way in Ypredicted; only the
            // statistics use weighted values.
            var predictedY = x.Select(d => ComputeValue(d)).ToArray();

            var weightedY            = ApplyWeightToData(y, weights);
            var weightedPredictedY   = ApplyWeightToData(predictedY, weights);

            this.R2                      = MathFunctions.CalculateR2(weightedY, weightedPredictedY);
            
            // When R² is NaN the exception leaves R2 set to NaN, while X, Y, Ypredicted and both
            // deviations keep their previous values.
            if (double.IsNaN(this.R2))
            {
                throw new ArgumentException("The model computed an R^2 of NaN", nameof(Coefficients));
            }

            this.NormalisedMeanDeviation = MathFunctions.ComputeAverageSumOfAbsoluteDifferences(weightedY, weightedPredictedY);
            this.SqrtMeanDeviation       = MathFunctions.CalculateAverageSqrtDeviation(weightedY, weightedPredictedY);
            this.X          = x.ToArray();
            this.Y          = y.ToArray();
            this.Ypredicted = predictedY;
        }

        private static IList<double> ApplyWeightToData(IList<double> data, IList<double> weights)
        {
            // Scaling by √w weights squared differences by w: with w = 9, an observed 2 and a
            // predicted 1 become 6 and 3. Zip stops at the end of the shorter list.
            return data.Zip(weights, (x, w) => x * Math.Sqrt(w)).ToArray();
        }

        public double[] Coefficients { get; protected set; }

        public double R2 { get; protected set; }

        public double NormalisedMeanDeviation { get; protected set; }

        public double SqrtMeanDeviation { get; protected set; }

        public virtual double ComputeValue(double x)
        {
            return double.NaN; 
        }

        public double[] X { get; protected set; }

        public double[] Y { get; protected set; }

        public double[] Ypredicted { get; protected set; }

    }

    public sealed class PolynomialCurveFit : CurveFitModelBase
    {
        public PolynomialCurveFit(double[] computedCoefficients, IList<double> x, IList<double> y) : base(computedCoefficients, x, y)
        {
            if (computedCoefficients == null)
            {
                throw new ArgumentNullException("computedCoefficients", "Must be non null");
            }

            if (computedCoefficients.Length == 0) // in phase 2 of ccdCalibration (TM) we will fit to the calibrated data. this makes it possible to know that the parameters are bogus. 
            {
                throw new ArgumentOutOfRangeException("computedCoefficients", string.Format("Expected find 1 or more coefficients but you only supplied {0}", computedCoefficients.Length));  
            } 
        }

        /// <summary>
        /// The polynomial order
        /// </summary>
        public int PolynomialOrder => Coefficients.Length - 1;

        /// <summary>
        /// Flags a model with at least one NaN coefficient; ComputeValue on such a model returns
        /// NaN.
        /// </summary>
        public bool IsInvalid => this.Coefficients.Any(d => double.IsNaN(d));

        public override string ModelDescription => nameof(PolynomialCurveFit);

        public override double ComputeValue(double x)
        {
            // Powers of x are built by repeated multiplication, and coefficient i pairs with x^i:
            // for [1, 2, 3] at x = 2 the sum is 1 + 4 + 12 = 17.
            double sum            = 0; 
            double cumulativeSum  = 1.0;  

            for (int i=0; i < this.Coefficients.Length; i++)
            {
                sum += this.Coefficients[i] * cumulativeSum;
                cumulativeSum *= x;
            }

            return sum; 
        }
    }

    public sealed class SqrtCurve : CurveFitModelBase
    {
        private const int ExpectedNumberOfCoefficients = 3; 

        public SqrtCurve(double[] computedCoefficients, IList<double> x, IList<double> y) : base(computedCoefficients, x, y)
        {
            // Only three coefficients fit the x, √x, constant form. This length is checked after
            // the base constructor, which may already have evaluated the curve when x was given.
            if (computedCoefficients.Length != ExpectedNumberOfCoefficients)
            {
                throw new ArgumentOutOfRangeException("computedCoefficients", string.Format("Expected find {0} coefficients but you only supplied {1}", ExpectedNumberOfCoefficients, computedCoefficients.Length));
            }
        }

        public override string ModelDescription => nameof(SqrtCurve);

        public override double ComputeValue(double x)
        {
            // A negative x makes Math.Sqrt return NaN, so the value there is NaN.
            return Coefficients[0] * x + Coefficients[1] * Math.Sqrt(x) + Coefficients[2];
        }
    }

    public sealed class PowerLawCurveFitModel : CurveFitModelBase
    {
        private const int ExpectedNumberOfCoefficients = 2;

        public PowerLawCurveFitModel(double[] computedCoefficients, IList<double> x, IList<double> y) : base(computedCoefficients, x, y)
        {
            if (computedCoefficients ==null)
            {
                throw new ArgumentNullException(nameof(computedCoefficients), "Must be non null");
            }
            if (computedCoefficients.Length != ExpectedNumberOfCoefficients)
            {
                throw new ArgumentOutOfRangeException(nameof(computedCoefficients), $"Expected find {ExpectedNumberOfCoefficients} coefficients but you only supplied {computedCoefficients.Length}");
            }
        }

        public override string ModelDescription => nameof(PowerLawCurveFitModel);

        public override double ComputeValue(double x)
        {
            // With a negative exponent a zero base would give infinity; with b = -1 the substitute
            // gives a·1e30 instead.
            if (x == 0) x = 1e-30; // Avoid a zero base in the pow function below
            return Coefficients[0] * Math.Pow(x, Coefficients[1]);
        }
    }
}
