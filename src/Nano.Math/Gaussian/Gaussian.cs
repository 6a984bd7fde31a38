using System;

namespace Nano.Math.Gaussian
{	
	public static class Gaussian
	{
		/// <summary>
		/// Calculates Gaussian value for given parameters.
		/// </summary>
		/// <param name="x">x position</param>
		/// <param name="a">amplitude</param>
		/// <param name="mu">center</param>
		/// <param name="sigma">standard deviation</param>
		/// <returns>calculated value</returns>
		public static double Value(double x, double a, double mu, double sigma)
		{
			// a is the area under the curve, not the peak height: a=1, sigma=1 gives about 0.399
			// at x=mu.
			return a *
				   System.Math.Exp(-PowerFunctions.sqr(x - mu) /
					  (2.0 * PowerFunctions.sqr(sigma))) /
				   (sigma * System.Math.Sqrt(System.Math.PI * 2.0));
		}

		public static double ValueWithPolynomial(double x, double a, double mu, double sigma, double p0, double p1)
		{
			double gaussianValue = Gaussian.Value(x, a, mu, sigma);
			// A NaN p0 switches off the linear background, and p1 is then ignored.
			if (!double.IsNaN(p0))
			{
				gaussianValue += p0 + p1 * x;
			}

			return gaussianValue;
		}

	}
}
