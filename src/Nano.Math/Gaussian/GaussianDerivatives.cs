/*
 * Partial derivatives of the normalized Gaussian in Gaussian.Value with respect to its amplitude,
 * centre and width, plus the term for a polynomial coefficient.
 */
using System;

namespace Nano.Math.Gaussian
{
	public static class GaussianDerivatives
	{
		/// <summary>
		/// Value is linear in a, so its derivative is the same curve evaluated with a set to 1.
		/// </summary>
		public static double dGaussiandA(double x, double mu, double sigma)
		{
			return Gaussian.Value(x, 1.0, mu, sigma);
		}

		public static double dGaussiandMU(double x, double a, double mu, double sigma)
		{
			return (a * (x - mu) * System.Math.Exp(-PowerFunctions.sqr(x - mu) / (2.0 * PowerFunctions.sqr(sigma)))) /
				   (PowerFunctions.cube(sigma) * System.Math.Sqrt(2.0 * System.Math.PI));
		}

		/// <summary>
		/// Product rule: the first term comes from the exponent, and the second from the 1/sigma
		/// normalization factor.
		/// </summary>
		public static double dGaussiandSIGMA(double x, double a, double mu, double sigma)
		{
			return a * PowerFunctions.sqr(x - mu) / (System.Math.Sqrt(2.0 * System.Math.PI) * PowerFunctions.power4(sigma)) *
				   System.Math.Exp(-PowerFunctions.sqr(x - mu) / (2.0 * PowerFunctions.sqr(sigma)))
				   - a / (System.Math.Sqrt(2.0 * System.Math.PI) * PowerFunctions.sqr(sigma)) *
				   System.Math.Exp(-PowerFunctions.sqr(x - mu) / (2.0 * PowerFunctions.sqr(sigma)));
		}

		public static double polynomialDerivative(double x, int n)
		{
			return PowerFunctions.powerN(x, n);
		}
	}
}
