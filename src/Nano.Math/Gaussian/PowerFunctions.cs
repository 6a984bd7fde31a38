/*
 * Computes integer powers by repeated multiplication; powerN loops n times, so an n of zero or
 * less returns 1.
 */
namespace Nano.Math.Gaussian
{
    using System;

    internal static class PowerFunctions
    {
        internal static double sqr(double x) => x * x;

        internal static double cube(double x) => x * x * x;

        internal static double power4(double x) => x * x * x * x;

        internal static double powerN(double x, int n)
        {
            double tmp = 1;
            for (int j = 0; j < n; j++)
            {
                tmp *= x;
            }

            return tmp;
        }
    }
}
