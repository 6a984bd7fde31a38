namespace Nano.Math.Gaussian
{
    public sealed class GaussianParameters
    {
        public double A { get; set; }

        public double Mu { get; set; }

        public double Sigma { get; set; }

        public double R2 { get; set; }

        public GaussianParameters(double a, double mu, double sigma, double r2)
        {
            this.A     = a;
            this.Mu    = mu;
            this.Sigma = sigma;
            this.R2    = r2;
        }

        public GaussianParameters() : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Return the value of the model at x.
        /// </summary>
        /// <param name="x">the X value</param>
        /// <returns>the value of the model at the x requested</returns>
        public double Value(double x)
        {
            return Gaussian.Value(x, this.A, this.Mu, this.Sigma);
        }

        /// <summary>
        /// Populate this object by copying values from another GaussianParameters
        /// </summary>
        /// <param name="other">The object to copy values from</param>
        internal void CopyFrom(GaussianParameters other)
        {
            this.A     = other.A;
            this.Mu    = other.Mu;
            this.Sigma = other.Sigma;
            this.R2    = other.R2;
        }

        public override string ToString()
        {
            // R2 is multiplied by 100, so it is shown as a percentage.
            return string.Format("mu: {0}, sigma: {1}, A: {2} (R^2={3})", System.Math.Round(Mu, 3), System.Math.Round(Sigma, 2), System.Math.Round(A, 1), System.Math.Round(R2 * 100, 5));
        }
    }

    /// <summary>
    /// Working state of one iterative fit. DistanceFromSolution starts at double.MaxValue, so the
    /// first computed distance compares as smaller.
    /// </summary>
    internal class GaussianParametersIteration
    { 
        public GaussianParameters PeakParameters;
        public double P0;
        public double P1;
        public int Iteration;
        public double DistanceFromSolution = double.MaxValue;

        public GaussianParametersIteration(GaussianParameters initialValues, double p0, double p1)
        {
            // Copies the values, so iterating never alters the caller's initialValues object.
            PeakParameters = new GaussianParameters(initialValues.A, initialValues.Mu, initialValues.Sigma, initialValues.R2);
            P0 = p0;
            P1 = p1;
            Iteration = 0;
        }

        internal void Clear()
        {
            // Marks the state as invalid with NaN. R2 and Iteration are left unchanged.
            PeakParameters.A = PeakParameters.Mu = PeakParameters.Sigma = P0 = P1 = DistanceFromSolution = double.NaN;   
        }

        /// <summary>
        /// Populate this object by copying values from another GaussianParametersIteration
        /// </summary>
        /// <param name="other">The object to copy values from</param>
        internal void CopyFrom(GaussianParametersIteration other)
        {
            // Copies into the existing PeakParameters instance, so the two iterations never share
            // one object.
            this.PeakParameters.CopyFrom(other.PeakParameters);
            P0 = other.P0;
            P1 = other.P1;
            DistanceFromSolution = other.DistanceFromSolution;
            Iteration = other.Iteration;
        }
    }
}
