/*
 * Runs RANSAC-style robust fitting. Each iteration fits a polynomial or √x curve to a random
 * subset of points, re-scores that model against all points with their weights, and keeps it if it
 * beats the best score so far. Iterations are spread over one slot per processor, found as the
 * iteration number modulo the processor count, and each slot owns a seeded Random and its own best
 * record. The final answer is the lowest-scoring model across slots, and the score comes from
 * ScoringMetric, which is read on every iteration.
 */
namespace Nano.Math.CurveFitting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Nano.BasicTypes.EdsCalibration;
    using Nano.BasicTypes;
    using Nano.Utils.Common;
    using ParallelForLoopExtensions = Rendario.Applications.NanoMineral.Utils.ParallelForLoopExtensions;

    public class RansacCurveFitFactory : IRansacCurveFitFactory
    {
        /// <summary>
        /// Lower scores are better for all three choices; OneMinusRSquared turns a higher R² into a
        /// lower score.
        /// </summary>
        public enum FitScoreMetric
        {
            Linear,
            Sqrt,
            OneMinusRSquared,
        }

        public ICurveFitFactory CurveFitFactory { get; }

        public FitScoreMetric ScoringMetric { get; set; } = FitScoreMetric.Sqrt;

        public RansacCurveFitFactory(ICurveFitFactory curveFitFactory)
        {
            this.CurveFitFactory = curveFitFactory;
        }

        /// <summary>
        /// Throw if the input parameter is invalid
        /// </summary>
        /// <param name="x">The x values</param>
        /// <param name="y">The y values</param>
        /// <param name="weight">The weights if required</param>
        private static void ThrowIfParametersAreInvalid(IList<double> x, IList<double> y, IList<double> weight)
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

            // An empty non-null weight list is rejected here, because its length must equal the
            // point count exactly.
            if (weight != null && weight.Count != x.Count)
            {
                throw new ArgumentException(string.Format("The number weights ({0} must be the same as the observations {1})", weight.Count, y.Count), nameof(x));
            }
        }

        public PolynomialCurveFit ComputeRansacFitPolynomial(IList<double> x, IList<double> y, int iterations, int minimumNumberPointsToChoose, int polynomialOrder, IList<double> weight = null)
        {
            // polynomialOrder is captured by the lambda and used for every subset fit.
            return ComputeRansacFitImpl(x, y, weight, iterations, minimumNumberPointsToChoose, (fx, fy, fw) => this.CurveFitFactory.ComputePolynomialFitToXY(fx, fy, polynomialOrder, fw));
        }

        public SqrtCurve ComputeRansacFitSqrt(IList<double> x, IList<double> y, int iterations, int minimumNumberPointsToChoose, IList<double> weight = null)
        {
            return ComputeRansacFitImpl(x, y, weight, iterations, minimumNumberPointsToChoose, (fx, fy, fw) => this.CurveFitFactory.ComputeSqrtLeastSquaresFit(fx, fy, fw));
        }

        private T ComputeRansacFitImpl<T>(IList<double> x, IList<double> y, IList<double> weights, int iterations, int minimumNumberPointsToChoose, Func<double[], double[], double[], T> curveModelFunctor) where T :class, ICurveFitModel
        {
            ThrowIfParametersAreInvalid(x, y, weights);

            if (weights == null)
            {
                // Ones give every point equal influence, both in the subset fits and in the
                // full-data scoring.
                weights = Enumerable.Repeat (1.0, x.Count).ToArray(); 
            }

            int numTotalPoints = x.Count; 
           
            int maxThreads = Environment.ProcessorCount;
            // Each slot's Random is seeded with its slot index, from 0 up to ProcessorCount - 1.
            var bestModelsThreadLocal = Enumerable.Range(0, maxThreads).Select(i => new BestRansacModel<T>(i)).ToArray();

            ParallelForLoopExtensions.RunForLoopInParallelUsingThreads(iterations,
                i =>
                {
                    // The slot comes from the iteration index: with 8 processors, iterations 3, 11
                    // and 19 all use slot 3, with its Random and its best record.
                    int         threadIndex = i % maxThreads;
                    Random      random = bestModelsThreadLocal[threadIndex].RandomNumberGenerator;
                    var         randomIndices = GetRandomIndices(numTotalPoints, minimumNumberPointsToChoose, random);

                    double[] randomX = randomIndices.Select(index => x[index]).ToArray();
                    double[] randomY = randomIndices.Select(index => y[index]).ToArray();
                    double[] randomWeights = randomIndices.Select(index => weights[index]).ToArray();

                    // The model is built from the subset only. StoreModelFitForPoints then
                    // replaces its statistics with those over all points and weights, so the score
                    // measures how well the subset's curve explains the full data.
                    var potentialModel         = curveModelFunctor(randomX, randomY, randomWeights);
                    potentialModel.StoreModelFitForPoints(x, y, weights);
                    var potentialModelScore = GetScoreMetricFromPotentialSolution(potentialModel);

                    // The strict comparison keeps the earlier model on a tie, and a NaN score
                    // never replaces the record.
                    if (potentialModelScore< bestModelsThreadLocal[threadIndex].BestAvgDeviation)
                    {
                        bestModelsThreadLocal[threadIndex].BestSampleX         = randomX;
                        bestModelsThreadLocal[threadIndex].BestSampleY         = randomY;
                        bestModelsThreadLocal[threadIndex].BestAvgDeviation    = potentialModelScore;
                        bestModelsThreadLocal[threadIndex].BestModel           = potentialModel;
                    }
                }, "Ransac Evaluation Thread", maxThreads, 32);

            // Slots that never improved still hold double.MaxValue and a null model, so they sort
            // last; with zero iterations every slot is like that and the result is null.
            return bestModelsThreadLocal.OrderBy(o => o.BestAvgDeviation).Select(o => o.BestModel).First();
        }

        private double GetScoreMetricFromPotentialSolution(ICurveFitModel potentialModel)
        {
            double result; 

            // An enum value not listed falls back to the linear mean deviation.
            switch (ScoringMetric)
            {
                case FitScoreMetric.Linear:
                    result = potentialModel.NormalisedMeanDeviation;
                    break;
                case FitScoreMetric.Sqrt:
                    result = potentialModel.SqrtMeanDeviation;
                    break;
                case FitScoreMetric.OneMinusRSquared:
                    result = 1.0 - potentialModel.R2;
                    break;
                default:
                    result = potentialModel.NormalisedMeanDeviation;
                    break;
            }

            return result; 
        }

        /// <summary>
        /// Code stolen from https://forum.unity.com/threads/randomizing-the-contents-of-a-list.168482/
        /// </summary>
        /// <param name="numTotalPoints">Number of total points</param>
        /// <param name="minimumNumberPointsToChoose">The number of points to use</param>
        /// <param name="random">A random number generator</param>
        /// <returns>An array of integer that are sorted ascending and are valid indices into an array</returns>
        private static int[] GetRandomIndices(int numTotalPoints, int minimumNumberPointsToChoose, Random random)
        { 
            if (minimumNumberPointsToChoose > numTotalPoints)
            {
                throw new ArgumentException("The number of points used for fitting cannot be larger than the total number of points.");
            }

            var randomIndices = Enumerable.Range(0,numTotalPoints).ToList(); 

            // A Fisher–Yates shuffle: each position, working back from the end, swaps with a
            // random index at or before it, which gives a uniform permutation.
            for (int i = numTotalPoints - 1; i > 0; i--)
            {
                int rnd          = random.Next(i + 1);
                int temp         = randomIndices[i];
                randomIndices[i] = randomIndices[rnd];
                randomIndices[rnd] = temp;
            }

            // Pick between the minimum number of points and the maximum number of points using a uniformly distributed 
            // random number generator
            int distributionOfPointsToChoose = random.Next(numTotalPoints - minimumNumberPointsToChoose) + minimumNumberPointsToChoose;
            
            // The count is random.Next(n - min) + min, so it lies between min and n - 1. With n =
            // 10 and min = 3, Next(7) gives 0 to 6 and the subset has 3 to 9 points; when min
            // equals n, Next(0) returns 0 and all points are taken. Sorting puts the chosen
            // indices back in ascending order.
            return randomIndices.Take(distributionOfPointsToChoose).OrderBy(x => x).ToArray(); 
        }

        ///<summary>Store the best model</summary>
        private sealed class BestRansacModel<T> where T : class, ICurveFitModel
        { 
            /// <summary>
            /// The x values of the subset that produced BestModel.
            /// </summary>
            public double[] BestSampleX;

            public double[] BestSampleY;

            /// <summary>
            /// Starts at double.MaxValue so the slot's first finite score replaces it.
            /// </summary>
            public double BestAvgDeviation = double.MaxValue;
            
            public T BestModel; 

            public readonly Random RandomNumberGenerator; 

            public BestRansacModel(int i)
            {
                this.RandomNumberGenerator = new Random(i);
            }

            public override string ToString()
            {
                return string.Format("{0},R^2={1},", BestAvgDeviation, this.BestModel?.R2); 
            }
        }
    }
}
