/*
 * Fits a Gaussian peak, optionally with a straight-line background, to x/y samples by Gauss–Newton
 * iteration. Moment estimates of the mean, area and spread seed the search. Each step builds the
 * Jacobian of the model at the current parameters, solves the normal equations against the
 * residual with a pseudo-inverse, and adds the resulting step. A NaN background parameter on entry
 * selects the three-parameter peak-only fit, and any other value the five-parameter fit. The
 * parameters with the smallest summed absolute residual are returned together with their R² and
 * FWHM.
 */
namespace Nano.Math.Gaussian
{
    using System;
    using MathNet.Numerics.LinearAlgebra;

    /// <summary>
    /// Fit a 1D Gaussian (optionally with a straight line background) to a peak in a signal
    /// </summary>
    public static class GaussianFit
    {
        /// <summary>
        /// Fit a 1D gaussian to the peak in a noisy signal
        /// </summary>
        /// <param name="y">Signal values</param>
        /// <param name="x">x values (could be integers)</param>
        /// <param name="gaussianPeakParameters">The gaussian peak parameters that are calculated on return</param>
        /// <param name="fwhm">The full width half max of the peak is also returned</param>
        /// <returns>True if the peak could be fit to</returns>
        public static bool FitGaussianToPeak(Vector<double> y, Vector<double> x, out GaussianParameters gaussianPeakParameters, out double fwhm)
        {
            double p0, p1;
            // NaN background parameters select the peak-only fit with three unknowns.
            p0 = p1 = double.NaN;

            return FitGaussianToPeak(y, x, out gaussianPeakParameters, out fwhm, ref p0, ref p1);
        }

        /// <summary>
        /// Fit a 1D gaussian to the peak in a noisy signal
        /// </summary>
        /// <param name="x">x values (could be integers)</param>
        /// <param name="y">Signal values</param>
        /// <param name="gaussianPeakParameters">The gaussian peak parameters that are calculated on return</param>
        /// <returns>True if the peak could be fit to</returns>
        public static bool FitGaussianToPeak(double[] y, double[] x, out GaussianParameters gaussianPeakParameters)
        {
            return FitGaussianToPeak(Vector<double>.Build.Dense(y), Vector<double>.Build.Dense(x), out gaussianPeakParameters, out _);
        }

        public static bool FitGaussianPolynomialToPeak(double[] y, double[] x, out GaussianParameters gaussianPeakParameters, out double gradient, out double offset)
        {
            // Zero rather than NaN turns on the five-parameter fit. The offset is passed as p0 and
            // the gradient as p1, and both return the fitted background.
            gradient = offset = 0; 
            return FitGaussianToPeak(Vector<double>.Build.Dense(y), Vector<double>.Build.Dense(x), out gaussianPeakParameters, out _, ref offset, ref gradient);
        }

        private static bool FitGaussianToPeak(Vector<double> y, Vector<double> x, out GaussianParameters gaussianPeakParameters, out double fwhm, ref double p0, ref double p1)
        {
            if (y == null || x == null)
            {
                throw new ArgumentNullException();
            }

            if (y.Count != x.Count)
            {
                throw new ArgumentException(string.Format("You must have the same number of entries in the X and Y vectors {0} vs {1}", x.Count, y.Count), "y");
            }

            if (y.Count < 2 || x.Count < 2)
            {
                throw new ArgumentOutOfRangeException(string.Format("You must supply at least 2 data points to work (you supplied {0}", x.Count));
            }

            // If the fit fails later, the caller gets this initial estimate back together with
            // false.
            gaussianPeakParameters = EstimateInitialGaussianParameters(y, x, ref p0, ref p1);
            var currentParameters = new GaussianParametersIteration(gaussianPeakParameters, p0, p1);
            var bestParameters    = new GaussianParametersIteration(gaussianPeakParameters, p0, p1);

            // The Jacobian's rows are A, Mu, Sigma and, when there is a background, P0 and P1; its
            // columns are observations.
            int       numberOfParametersToFitTo = double.IsNaN(p0) ? 3: 5;
            var       matrix    = Matrix<double>.Build.Dense(numberOfParametersToFitTo, x.Count);
            double    prevValue = double.MaxValue;
            for (int iteration=0; iteration < 100; iteration++)
            {
                currentParameters.Iteration = iteration;

                bool skipBackgroundLine = double.IsNaN(p0); 
                BuildJacobian(matrix, x, currentParameters.PeakParameters.A, currentParameters.PeakParameters.Mu, currentParameters.PeakParameters.Sigma, skipBackgroundLine);
                double delta       = UpdateSolution(matrix, x, y, ref currentParameters, ref bestParameters);

                if (double.IsNaN(delta))
                {
                    fwhm = 0;
                    return false; 
                }

                // Stops when the step falls below 1e-12, when a step grows to more than four times
                // the previous one, or when UpdateSolution returns 0 after more than 20 iterations
                // without improvement.
                if (delta < 1e-12 || Math.Abs(prevValue) < Math.Abs(delta/4) || delta == double.MaxValue)
                {
                    break;
                }
                prevValue = delta;
            }

            // Results come from the iteration with the smallest summed absolute residual, not from
            // the last step taken.
            gaussianPeakParameters = bestParameters.PeakParameters;
            p0 = bestParameters.P0;
            p1 = bestParameters.P1;
            gaussianPeakParameters.R2 = ComputeR2(y, x, gaussianPeakParameters, p0, p1);
            
            fwhm = GetFwHm(bestParameters.PeakParameters.Sigma);
            return true;
        }

        private static double EstimateInitialAverage(Vector<double> y, Vector<double> x)
        {
            var     sum      = y.Sum();
            double  xyAverage = 0;
            for (int i=0; i < x.Count; i++)
            {
                xyAverage += x[i] * y[i];
            }

            // A signal-weighted mean of x: for x = 0, 1, 2 and y = 1, 2, 1 it is (0 + 2 + 2) / 4 =
            // 1. A signal that sums to zero gives a non-finite result.
            return xyAverage / sum; 
        }

        private static GaussianParameters EstimateInitialGaussianParameters(Vector<double> y, Vector<double> x, ref double p0, ref double p1)
        {
            var paramatersToFit = new GaussianParameters();
            paramatersToFit.Mu = EstimateInitialAverage(y, x);
            // The sum of the samples times the spacing of the first two x values estimates the
            // amplitude A; the example above gives 4 × 1 = 4.
            var xStep = x.Count > 1 ? (x[1] - x[0]) : 1.0;
            paramatersToFit.A = y.Sum() * xStep;
            paramatersToFit.Sigma = EstimateStandardDeviation(y, x, paramatersToFit.A, paramatersToFit.Mu);
            
            if (!double.IsNaN(p0))
            {
                // A non-NaN background is reset to zero, so the fit starts from a flat line at
                // zero.
                p0 = p1 = 0; 
            }

            paramatersToFit.R2 = ComputeR2(y, x, paramatersToFit, p0, p1);

            return paramatersToFit;
        }

        private static double ComputeR2(Vector<double> y, Vector<double> x, GaussianParameters gaussianPeakParameters, double p0, double p1)
        {
            // Peak-only fits have NaN background values, so zero is substituted locally and the
            // prediction contains no background.
            if (double.IsNaN(p0))
            {
                p0 = p1 = 0; 
            }

            var predictedY = BuildGaussianPlusLine(x, gaussianPeakParameters.A, gaussianPeakParameters.Mu, gaussianPeakParameters.Sigma, p0, p1);
            return MathFunctions.CalculateR2(y, predictedY);
        }

        private static double EstimateStandardDeviation(Vector<double> y, Vector<double> x, double a, double mu)
        {
            double stdDev = 0;
            for (int i=0; i < x.Count; i++)
            {
                stdDev += y[i] * PowerFunctions.sqr(x[i] - mu);
            }

            // The square root of the signal-weighted variance; for the example values it is √2 /
            // √4 ≈ 0.707.
            return Math.Sqrt(stdDev) / Math.Sqrt(y.Sum());
        }

        private static Vector<double> BuildGaussianPlusLine(Vector<double> x, double a, double mu, double sigma, double p0, double p1)
        {
            double[] valuesOfModel = new double[x.Count];
            for (int i = 0; i < x.Count; i++)
            {
                valuesOfModel[i] = Gaussian.ValueWithPolynomial(x[i], a, mu, sigma, p0, p1);
            }

            return Vector<double>.Build.Dense(valuesOfModel);
        }

        /// <summary>
        /// Build the Jacobian of the model with respect to its parameters (A, Mu, Sigma and optionally the background line).
        /// </summary>
        /// <param name="matrix">a matrix where each row is a derivative and each column is an observation </param>
        /// <param name="x">x values </param>
        /// <param name="a">est of amplitude</param>
        /// <param name="mu">mean value</param>
        /// <param name="sigma">stddev</param>
        /// <param name="skipPolynomial">Don't compute the polynomial entries in the derivative.</param>
        private static void BuildJacobian(Matrix<double> matrix, Vector<double> x, double a, double mu, double sigma, bool skipPolynomial)
        {
            int numberOfParametersToFitTo = skipPolynomial ? 3: 5;
            // The caller allocates the matrix once and it is refilled on each iteration, so its
            // shape must match the fit mode.
            if (matrix.RowCount != numberOfParametersToFitTo)
            {
                throw new ArgumentException(string.Format("Matrix size ({0}) doesn't match the data size {1}", matrix.RowCount, numberOfParametersToFitTo), "matrix");
            }

            if (matrix.ColumnCount != x.Count)
            {
                throw new ArgumentException("Matrix height should be 6 - 3 for Gaussian and 3 for polynomial");
            }

            for (int i=0; i< x.Count;i ++)
            {
                var xVal = x[i];
                var dA     = GaussianDerivatives.dGaussiandA(xVal, mu, sigma);
                var dMU    = GaussianDerivatives.dGaussiandMU(xVal, a, mu, sigma);
                var dSigma = GaussianDerivatives.dGaussiandSIGMA(xVal, a, mu, sigma);
                
                matrix[0, i] = dA;
                matrix[1, i] = dMU;
                matrix[2, i] = dSigma;

                if (!skipPolynomial)
                {   
                    // Row 3 is filled with 1 for every observation; it is the entry paired with
                    // P0.
                    matrix[3, i] = 1; 
                    matrix[4, i] = GaussianDerivatives.polynomialDerivative(xVal, 1); 
                }
            }
        }

        private static double UpdateSolution(Matrix<double> jacobian, Vector<double> x, Vector<double> y, ref GaussianParametersIteration currentParameters, ref GaussianParametersIteration bestParameters)
        {
            // For a parameters-by-observations Jacobian, J·Jᵀ gives the small square matrix of the
            // normal equations, 3×3 or 5×5.
            Matrix<double> squared   = jacobian.TransposeAndMultiply(jacobian);
            var gaussianPlusBackgroundData = BuildGaussianPlusLine(x, currentParameters.PeakParameters.A, currentParameters.PeakParameters.Mu, currentParameters.PeakParameters.Sigma, currentParameters.P0, currentParameters.P1);
         
            // The local y becomes the residual, observed minus modelled; the caller's vector is
            // unchanged because Subtract returns a new vector.
            y = y.Subtract(gaussianPlusBackgroundData);
            bool betterFit = false;

            // The summed absolute residual is the measure used to pick the best parameters.
            currentParameters.DistanceFromSolution = y.SumMagnitudes();
            if (currentParameters.DistanceFromSolution < bestParameters.DistanceFromSolution)
            {
                betterFit = true;
            }
            else if ((currentParameters.Iteration - bestParameters.Iteration) > 20)
            {
                // Exit - no more improvement ...
                return 0; 
            }

            if (betterFit)
            {
                // Values are copied into best's own objects, so later updates to current do not
                // change the stored best.
                bestParameters.CopyFrom(currentParameters);
            }

            var mult = jacobian.Multiply(y);
            bool successfulInversion = true;
            Vector<double> delta;

            try
            {
                // The step is (J·Jᵀ)⁺ · J·r. The pseudo-inverse also handles a singular matrix,
                // and a decomposition that does not converge ends the fit with NaN.
                delta = squared.PseudoInverse().Multiply(mult);
            }
            catch (MathNet.Numerics.NonConvergenceException)
            {
                successfulInversion = false;
                delta = null;
            }

            if (!successfulInversion)
            {
                // Clear sets current to NaN, while best keeps its last improvement; the NaN return
                // still makes the fit report failure.
                currentParameters.Clear();
                return double.NaN; 
            }

            currentParameters.PeakParameters.A     += delta[0];
            currentParameters.PeakParameters.Mu    += delta[1];
            currentParameters.PeakParameters.Sigma += delta[2];

            // Background steps apply only in the five-parameter mode, where delta has five
            // entries.
            if (!double.IsNaN(currentParameters.P0))
            {
                currentParameters.P0 += delta[3];
                currentParameters.P1 += delta[4];
            }
            // A negative width is treated as a failed fit.
            if (currentParameters.PeakParameters.Sigma < 0)
            {
                return double.NaN; 
            }

            // The summed magnitude of the step drives the convergence test in the caller.
            return delta.SumMagnitudes();
        }

        /// <summary>
        /// Compute the FWHM from the sigma value
        /// </summary>
        /// <param name="sigma">The sigma value</param>
        /// <returns>The FWHM</returns>
        public static double GetFwHm(double sigma) =>  SCALE * sigma;

        /// <summary>
        /// Compute the Sigma from FWHM
        /// </summary>
        /// <param name="fwhm">The FWHM</param>
        /// <returns>The Sigma</returns>
        public static double GetSigma(double fwhm) => fwhm / SCALE;

        /// <summary>
        /// The ratio between FWHM and sigma for a Gaussian, about 2.3548: sigma = 1 gives FWHM ≈
        /// 2.355, and GetSigma divides by the same factor.
        /// </summary>
        private static double SCALE = 2 * Math.Sqrt(2 * Math.Log(2));

    }
}
