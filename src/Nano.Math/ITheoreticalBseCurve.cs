namespace Nano.Math
{
    /// <summary>
    /// Will return the expected BSE value for a given material.
    /// </summary>
    public interface ITheoreticalBseCurve
    {
        /// <summary>
        /// Looked up by the formula string exactly as given.
        /// </summary>
        double GetExpectedBseValueForMaterial(string materialChemicalFormula);
    }
}
