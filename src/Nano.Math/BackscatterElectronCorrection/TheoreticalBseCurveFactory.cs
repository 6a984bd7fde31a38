/*
 * Fits a polynomial that maps a backscatter value estimated from a material's chemical formula to
 * the backscatter value actually measured for it. Each calibration material's formula is parsed
 * into weight percentages keyed by atomic number and passed to the periodic-table helper. The
 * estimate becomes an x value and the measured value the matching y. The fitted curve later sends
 * a new formula through that same estimate and evaluates the polynomial there, so fitting and
 * lookup share one estimation path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nano.Utils.Common.QSUtils;

namespace Nano.Math
{
    public static class TheoreticalBseCurveFactory
    {
        public static ITheoreticalBseCurve ComputeTheoreticalBseCurve(IEnumerable<MeasuredMaterial> measuredMaterials, int polynomialOrder)
        {
            // Count() enumerates the sequence, and the Select below enumerates it again. Fewer
            // than two points cannot define a curve.
            if (measuredMaterials.Count() <= 1)
            {
                throw new ArgumentException("You must supply 2 or more measured materials", "measuredMaterials");
            }

            var data = measuredMaterials.Select(o => new Tuple<double, double>(GetEstimatedBseForMaterial(o.MaterialChemicalFormula), o.MeasuredBseValue)).ToList();
            var xData = data.Select(o => o.Item1).ToArray();
            var yData = data.Select(o => o.Item2).ToArray();

            return new TheoreticalBseCurve(xData, yData, polynomialOrder);
        }


        public static ITheoreticalBseCurve ComputeTheoreticalBseCurve(IEnumerable<MeasuredMaterial> measuredMaterials)
        {
            // With the default order of count minus one, three materials give a quadratic, which
            // passes through all three points when their estimates differ. A single material gives
            // order 0 and is rejected by the overload.
            var polynomialOrder = measuredMaterials.Count() - 1;
            return ComputeTheoreticalBseCurve(measuredMaterials, polynomialOrder);
        }

        public static double GetEstimatedBseForMaterial(string materialChemicalFormula)
        {
            var parser = new ChemicalFormulaParser();
            var weightPercentages = parser.ParseWeightPercentage(materialChemicalFormula);
            var atomicWeightPercentages = new Dictionary<int, double>();
            foreach (var weightPercentage in weightPercentages)
            {
                // Add, unlike the indexer, throws ArgumentException if two parsed entries share an
                // atomic number.
                atomicWeightPercentages.Add(weightPercentage.Key.AtomicNumber, weightPercentage.Value);
            }
            return QSPeriodicTable.GetCalibratedBackscatter(atomicWeightPercentages);
        }

    }

    public class MeasuredMaterial
    {
        public MeasuredMaterial(string materialChemicalFormula, double measuredBseValue)
        {
            MaterialChemicalFormula = materialChemicalFormula;
            MeasuredBseValue = measuredBseValue;
        }

        public string MaterialChemicalFormula { get; }

        public double MeasuredBseValue { get; }

    }


    public class TheoreticalBseCurve : PolynomialCurve, ITheoreticalBseCurve
    {
        public TheoreticalBseCurve(double[] x, double[] y, int polynomialOrder) : base(x, y, polynomialOrder)
        {
        }

        /// <summary>
        /// The x value is made the same way as during fitting, so the result is in the measured
        /// units.
        /// </summary>
        public double GetExpectedBseValueForMaterial(string materialChemicalFormula)
        {
            var estimatedBse = TheoreticalBseCurveFactory.GetEstimatedBseForMaterial(materialChemicalFormula);
            return Evaluate(estimatedBse);
        }
    }
}
