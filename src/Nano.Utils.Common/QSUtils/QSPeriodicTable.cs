/*
 * Holds a fixed table of the first 92 elements and serves lookups by atomic number or by symbol;
 * ChemicalFormulaParser uses the symbol lookup to resolve each symbol it reads. The symbol
 * dictionary is built from the array when the class initialises, so both lookups return the same
 * QSElement instances. It also estimates the backscatter coefficient of a compound from weight
 * percentages keyed by atomic number, as a weighted mean of a cubic polynomial evaluated for each
 * element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nano.Utils.Common.QSUtils
{
    /// <summary>
    /// The elements from H to U: symbol, standard atomic weight and the K-alpha1, K-beta1 and L-alpha1 emission
    /// energies in eV of the X-ray Data Booklet, NaN where it has none.
    /// </summary>
    public static class QSPeriodicTable
    {
        /// <summary>
        /// Each missing line is stored as NaN, which ILine.DefaultValue then reports. Every
        /// comparison with NaN is false, so callers have to test a line with double.IsNaN.
        /// </summary>
        private const double NaN = double.NaN;

        /// <summary>
        /// Rows run in ascending atomic number from 1 with no gaps, and GetElement(int) relies on
        /// this to index by atomicNumber - 1. The arguments are atomic number, symbol, atomic
        /// weight, then K-alpha, K-beta and L-alpha in eV. Inserting or reordering a row would
        /// shift every lookup by number.
        /// </summary>
        private static readonly QSElement[] Elements =
        {
            new QSElement(1, "H", 1.008, NaN, NaN, NaN),
            new QSElement(2, "He", 4.0026, NaN, NaN, NaN),
            new QSElement(3, "Li", 6.94, 54.3, NaN, NaN),
            new QSElement(4, "Be", 9.0122, 108.5, NaN, NaN),
            new QSElement(5, "B", 10.81, 183.3, NaN, NaN),
            new QSElement(6, "C", 12.011, 277.0, NaN, NaN),
            new QSElement(7, "N", 14.007, 392.4, NaN, NaN),
            new QSElement(8, "O", 15.999, 524.9, NaN, NaN),
            new QSElement(9, "F", 18.998, 676.8, NaN, NaN),
            new QSElement(10, "Ne", 20.180, 848.6, NaN, NaN),
            new QSElement(11, "Na", 22.990, 1041.0, 1071.1, NaN),
            new QSElement(12, "Mg", 24.305, 1253.6, 1302.2, NaN),
            new QSElement(13, "Al", 26.982, 1486.7, 1557.4, NaN),
            new QSElement(14, "Si", 28.085, 1740.0, 1835.9, NaN),
            new QSElement(15, "P", 30.974, 2013.7, 2139.1, NaN),
            new QSElement(16, "S", 32.06, 2307.8, 2464.0, NaN),
            new QSElement(17, "Cl", 35.45, 2622.4, 2815.6, NaN),
            new QSElement(18, "Ar", 39.948, 2957.7, 3190.5, NaN),
            new QSElement(19, "K", 39.098, 3313.8, 3589.6, NaN),
            new QSElement(20, "Ca", 40.078, 3691.7, 4012.7, 341.3),
            new QSElement(21, "Sc", 44.956, 4090.6, 4460.5, 395.4),
            new QSElement(22, "Ti", 47.867, 4510.8, 4931.8, 452.2),
            new QSElement(23, "V", 50.942, 4952.2, 5427.3, 511.3),
            new QSElement(24, "Cr", 51.996, 5414.7, 5946.7, 572.8),
            new QSElement(25, "Mn", 54.938, 5898.8, 6490.5, 637.4),
            new QSElement(26, "Fe", 55.845, 6403.8, 7058.0, 705.0),
            new QSElement(27, "Co", 58.933, 6930.3, 7649.4, 776.2),
            new QSElement(28, "Ni", 58.693, 7478.2, 8264.7, 851.5),
            new QSElement(29, "Cu", 63.546, 8047.8, 8905.3, 929.7),
            new QSElement(30, "Zn", 65.38, 8638.9, 9572.0, 1011.7),
            new QSElement(31, "Ga", 69.723, 9251.7, 10264.2, 1097.9),
            new QSElement(32, "Ge", 72.630, 9886.4, 10982.1, 1188.0),
            new QSElement(33, "As", 74.922, 10543.7, 11726.2, 1282.0),
            new QSElement(34, "Se", 78.971, 11222.4, 12495.9, 1379.1),
            new QSElement(35, "Br", 79.904, 11924.2, 13291.4, 1480.4),
            new QSElement(36, "Kr", 83.798, 12649.0, 14112.0, 1586.0),
            new QSElement(37, "Rb", 85.468, 13395.3, 14961.3, 1694.1),
            new QSElement(38, "Sr", 87.62, 14165.0, 15835.7, 1806.6),
            new QSElement(39, "Y", 88.906, 14958.4, 16737.8, 1922.6),
            new QSElement(40, "Zr", 91.224, 15775.1, 17667.8, 2042.4),
            new QSElement(41, "Nb", 92.906, 16615.1, 18622.5, 2165.9),
            new QSElement(42, "Mo", 95.95, 17479.3, 19608.3, 2293.2),
            new QSElement(43, "Tc", 98, 18367.1, 20619.0, 2424.0),
            new QSElement(44, "Ru", 101.07, 19279.2, 21656.8, 2558.6),
            new QSElement(45, "Rh", 102.91, 20216.1, 22723.6, 2696.7),
            new QSElement(46, "Pd", 106.42, 21177.1, 23818.7, 2838.6),
            new QSElement(47, "Ag", 107.87, 22162.9, 24942.4, 2984.3),
            new QSElement(48, "Cd", 112.41, 23173.6, 26095.5, 3133.7),
            new QSElement(49, "In", 114.82, 24209.7, 27275.9, 3286.9),
            new QSElement(50, "Sn", 118.71, 25271.3, 28486.0, 3444.0),
            new QSElement(51, "Sb", 121.76, 26359.1, 29725.6, 3604.7),
            new QSElement(52, "Te", 127.60, 27472.3, 30995.7, 3769.3),
            new QSElement(53, "I", 126.90, 28612.0, 32294.7, 3937.7),
            new QSElement(54, "Xe", 131.29, 29779.0, 33624.0, 4109.9),
            new QSElement(55, "Cs", 132.91, 30972.8, 34986.9, 4286.5),
            new QSElement(56, "Ba", 137.33, 32193.6, 36378.2, 4466.3),
            new QSElement(57, "La", 138.91, 33441.8, 37801.0, 4651.0),
            new QSElement(58, "Ce", 140.12, 34719.7, 39257.3, 4840.2),
            new QSElement(59, "Pr", 140.91, 36026.3, 40748.2, 5033.7),
            new QSElement(60, "Nd", 144.24, 37361.0, 42271.3, 5230.4),
            new QSElement(61, "Pm", 145, 38724.7, 43826.0, 5432.5),
            new QSElement(62, "Sm", 150.36, 40118.1, 45413.0, 5636.1),
            new QSElement(63, "Eu", 151.96, 41542.2, 47037.9, 5845.7),
            new QSElement(64, "Gd", 157.25, 42996.2, 48697.0, 6057.2),
            new QSElement(65, "Tb", 158.93, 44481.6, 50382.0, 6272.8),
            new QSElement(66, "Dy", 162.50, 45998.4, 52119.0, 6495.2),
            new QSElement(67, "Ho", 164.93, 47546.7, 53877.0, 6719.8),
            new QSElement(68, "Er", 167.26, 49127.7, 55681.0, 6948.7),
            new QSElement(69, "Tm", 168.93, 50741.6, 57517.0, 7179.9),
            new QSElement(70, "Yb", 173.05, 52388.9, 59370.0, 7415.6),
            new QSElement(71, "Lu", 174.97, 54069.8, 61283.0, 7655.5),
            new QSElement(72, "Hf", 178.49, 55790.2, 63234.0, 7899.0),
            new QSElement(73, "Ta", 180.95, 57532.0, 65223.0, 8146.1),
            new QSElement(74, "W", 183.84, 59318.2, 67244.3, 8397.6),
            new QSElement(75, "Re", 186.21, 61140.3, 69310.0, 8652.5),
            new QSElement(76, "Os", 190.23, 63000.5, 71413.0, 8911.7),
            new QSElement(77, "Ir", 192.22, 64895.6, 73560.8, 9175.1),
            new QSElement(78, "Pt", 195.08, 66832.0, 75748.0, 9442.3),
            new QSElement(79, "Au", 196.97, 68803.7, 77984.0, 9713.3),
            new QSElement(80, "Hg", 200.59, 70819.0, 80253.0, 9988.8),
            new QSElement(81, "Tl", 204.38, 72871.5, 82576.0, 10268.5),
            new QSElement(82, "Pb", 207.2, 74969.4, 84936.0, 10551.5),
            new QSElement(83, "Bi", 208.98, 77107.9, 87343.0, 10838.8),
            new QSElement(84, "Po", 209, 79290.0, 89800.0, 11130.8),
            new QSElement(85, "At", 210, 81520.0, 92300.0, 11426.8),
            new QSElement(86, "Rn", 222, 83780.0, 94870.0, 11727.0),
            new QSElement(87, "Fr", 223, 86100.0, 97470.0, 12031.3),
            new QSElement(88, "Ra", 226, 88470.0, 100130.0, 12339.7),
            new QSElement(89, "Ac", 227, 90884.0, 102850.0, 12652.0),
            new QSElement(90, "Th", 232.04, 93350.0, 105609.0, 12968.7),
            new QSElement(91, "Pa", 231.04, 95868.0, 108427.0, 13290.7),
            new QSElement(92, "U", 238.03, 98439.0, 111300.0, 13614.7),
        };

        /// <summary>
        /// Static initialisers run in textual order, so Elements is filled before this line reads
        /// it. ToDictionary throws on a duplicate symbol, which would surface as a
        /// TypeInitializationException on first use of the class. Keys use the default
        /// case-sensitive comparison, so "Fe" is found but "FE" and "fe" are not.
        /// </summary>
        private static readonly Dictionary<string, QSElement> ElementsBySymbol = Elements.ToDictionary(e => e.Symbol);

        /// <summary>
        /// Valid for 1 to 92: 26 reads index 25, Fe. Zero, a negative number or anything above 92
        /// throws IndexOutOfRangeException instead of returning null, unlike the lookup by symbol.
        /// </summary>
        public static QSElement GetElement(int atomicNumber) => Elements[atomicNumber - 1];

        /// <summary>
        /// The element of a symbol, or null where there is none.
        /// </summary>
        internal static QSElement GetElement(string symbol)
        {
            QSElement element;
            // An unknown symbol gives null rather than an exception; ChemicalFormulaParser checks
            // for that null and throws an ArgumentException that gives the position in the
            // formula.
            return ElementsBySymbol.TryGetValue(symbol, out element) ? element : null;
        }

        /// <summary>
        /// The backscatter coefficient of a compound by Castaing's rule: the weight-fraction average of its elements'
        /// coefficients, each from Reuter's fit to the atomic number.
        /// </summary>
        /// <param name="atomicNumberWeightPercentages">The weight percent of each atomic number</param>
        public static double GetCalibratedBackscatter(IDictionary<int, double> atomicNumberWeightPercentages)
        {
            // Dividing by the sum of the given percentages makes the result a weighted mean even
            // when they do not add up to 100, so {26: 50, 14: 50} and {26: 1, 14: 1} give the same
            // value. An empty dictionary gives 0 / 0, which is NaN.
            double totalWeight = atomicNumberWeightPercentages.Values.Sum();
            // Example: Fe gives about 0.2795 and Si about 0.1644, so {26: 50, 14: 50} gives (50 ×
            // 0.2795 + 50 × 0.1644) / 100 ≈ 0.2219.
            return atomicNumberWeightPercentages.Sum(o => o.Value * GetBackscatterCoefficient(o.Key)) / totalWeight;
        }

        private static double GetBackscatterCoefficient(int z)
        {
            // A cubic in z, evaluated for any int without checking it against the table. For z =
            // 26: -0.0254 + 0.416 - 0.1257 + 0.0146 ≈ 0.2795; for z = 14 the result is about
            // 0.1644.
            return -0.0254 + 0.016 * z - 1.86e-4 * z * z + 8.3e-7 * z * z * z;
        }
    }
}
