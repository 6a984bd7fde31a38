/*
 * Static helpers that compare two equal-length series of numbers: centering, mean absolute
 * difference, mean square-root difference, Pearson correlation and its square, and Spearman rank
 * correlation. CorrelationCoefficient computes Pearson from running sums and falls back to
 * ComputeSpearmanRankCorrelation when the Pearson denominator is effectively zero. CalculateR2
 * builds on CorrelationCoefficient, and Spearman relies on GetRanks for tie-averaged ranks.
 * Methods that take two series throw ArgumentException when their lengths differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Nano.Math.Gaussian;

namespace Nano.Math
{
    public static class MathFunctions
    {

        /// <summary>
        /// Returns a new array and leaves the input untouched; an empty input gives an empty array,
        /// which also avoids calling Average on an empty sequence. Example: [1, 2, 3] has average 2
        /// and becomes [-1, 0, 1].
        /// </summary>
        public static double[] RemoveAverage(this IList<double> vec)
        {
            var ret = new double[vec.Count];
            if (vec.Count == 0)
                return ret;
            var average = vec.Average();
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vec[i] - average;
            }

            return ret;
        }

        public static double CorrelationCoefficient(this IList<double> vec1, IList<double> vec2)
        {
            if (vec1.Count != vec2.Count)
            {
                throw new ArgumentException("The vectors need to be the same size in order to compute the R^2 value");
            }

            var numObs = vec1.Count;
            var sumX = 0.0; // sum of x
            var sumY = 0.0; // sum of y
            var sumXy = 0.0; // sum of x*y
            var sumX2 = 0.0; // sum of x^2
            var sumY2 = 0.0; // sum of y^2

            // One pass gathers the five sums that the single-pass Pearson formula needs.
            for (var i = 0; i < numObs; ++i)
            {
                var x = vec1[i];
                var y = vec2[i];
                sumX = sumX + x;
                sumY = sumY + y;
                sumXy = sumXy + (x * y);
                sumX2 = sumX2 + (x * x);
                sumY2 = sumY2 + (y * y);
            } // i

            var left = (numObs * sumXy) - (sumX * sumY);
            var right = System.Math.Sqrt(((numObs * sumX2) - (sumX * sumX)) * ((numObs * sumY2) - (sumY * sumY)));

            // The denominator is zero when either series is constant, e.g. x = [2, 2, 2] gives
            // 3*12 - 6*6 = 0; the result then switches to Spearman instead of dividing by zero.
            if (System.Math.Abs(right) < 1e-280)
            {
                return ComputeSpearmanRankCorrelation(vec1.ToArray(), vec2.ToArray());
            }

            return left / right;
        }



        /// <summary>
        /// Averages |x[i] - y[i]| over all pairs and returns 0 for empty inputs. Example: x = [1,
        /// 5], y = [2, 2] gives (1 + 3) / 2 = 2.
        /// </summary>
        public static double ComputeAverageSumOfAbsoluteDifferences(this IList<double> y, IList<double> x)
        {

            if (x.Count != y.Count)
            {
                throw new ArgumentException("The vectors need to be the same size in order to compute the value");
            }
            if (x.Count == 0)
                return 0;


            var sum = 0.0;
            for (var i = 0; i < x.Count; ++i)
            {
                var difference = System.Math.Abs(x[i] - y[i]);
                sum +=  difference;
            } // i
            return sum / x.Count;
        }

        /// <summary>
        /// Averages the square root of each absolute difference, so large gaps weigh less than in a
        /// plain mean. Example: y0 = [0, 4], y1 = [1, 0] gives (1 + 2) / 2 = 1.5.
        /// </summary>
        public static double CalculateAverageSqrtDeviation(this IList<double> y0, IList<double> y1)
        {
            if (y1.Count != y0.Count)
            {
                throw new ArgumentException("The vectors need to be the same size in order to compute the value");
            }
            if (y0.Count == 0)
            {
                return 0;
            }
            var numObs = y0.Count;
            var sumDiff = 0.0;
            for (var i = 0; i < numObs; ++i)
            {
                var diff = System.Math.Sqrt(System.Math.Abs(y0[i] - y1[i]));
                sumDiff += diff;
            } // i
            return sumDiff / numObs;
        }



        /// <summary>
        /// Passes the result of CorrelationCoefficient through PowerFunctions.sqr, so it keeps that
        /// method's length check and Spearman fallback.
        /// </summary>
        public static double CalculateR2(this IList<double> x, IList<double> y)
        {
            return PowerFunctions.sqr(CorrelationCoefficient(x, y));
        }



        /// <summary>
        /// Compute the spearman rank correlation (https://en.wikipedia.org/wiki/Spearman%27s_rank_correlation_coefficient)
        /// There are some checks that need to be done on Nan, infinity, etc. when using this method
        /// </summary>
        /// <exception cref="ArgumentException">The input arrays do not have the same length.</exception>
        public static double ComputeSpearmanRankCorrelation(double[] array1, double[] array2)
        {
            if (array1.Length != array2.Length)
            {
                throw new ArgumentException("The input arrays must have the same length.");
            }

            var n = array1.Length;
            var ranksArray1 = GetRanks(array1);
            var ranksArray2 = GetRanks(array2);

            var differences = new double[n];
            for (var i = 0; i < n; i++)
            {
                differences[i] = ranksArray1[i] - ranksArray2[i];
            }

            var sumOfSquaredDifferences = 0.0;
            for (var i = 0; i < n; i++)
            {
                sumOfSquaredDifferences += differences[i] * differences[i];
            }

            // Applies 1 - 6*sum(d^2) / (n(n^2 - 1)); n is cast to double before squaring so large
            // lengths do not overflow int.
            return 1 - (6 * sumOfSquaredDifferences) / (n * ((double)n * n - 1));
        }

        /// <summary>
        /// Gives each element its 1-based rank in ascending order, with tied values sharing the
        /// average of the positions they occupy.
        /// </summary>
        static double[] GetRanks(double[] array)
        {
            var n = array.Length;
            var ranks = new double[n];
            var sortedArray = new double[n];
            Array.Copy(array, sortedArray, n);
            Array.Sort(sortedArray);

            for (var i = 0; i < n; i++)
            {
                var value = array[i];
                // The value always occurs in the sorted copy, so the search returns a matching
                // index, and the loop below walks back to the first copy of it.
                var first = Array.BinarySearch(sortedArray, value);
                while (first > 0 && sortedArray[first - 1] == value) first--;
                // Sums the 1-based positions of every copy and divides by the copy count. Example:
                // [3, 1, 3] sorts to [1, 3, 3]; each 3 gets (2 + 3) / 2 = 2.5 and 1 gets 1.
                double rank = first + 1;
                var numberOfOccurrences = 0;

                for (var j = first + 1; j < n; j++)
                {
                    if (sortedArray[j] != value) break;
                    rank += j + 1;
                    numberOfOccurrences++;
                }

                rank /= (numberOfOccurrences + 1);
                ranks[i] = rank;
            }

            return ranks;
        }

    }
}
