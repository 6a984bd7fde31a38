/*
 * Turns a formula into weight percentages by recursive descent: ParseGroup reads elements and
 * parenthesised groups, each followed by a count from ParseCount, and all the helpers advance one
 * shared position passed by ref. Counts of an element are summed wherever it appears, then
 * ParseWeightPercentage multiplies them by atomic weight and scales the total to 100.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nano.Utils.Common.QSUtils
{
    /// <summary>
    /// Reads a chemical formula such as "SiO2", "Fe2O3" or "Ca5(PO4)3F": element symbols with optional whole or decimal
    /// counts, and parenthesised groups with a count.
    /// </summary>
    public class ChemicalFormulaParser
    {
        /// <summary>
        /// The weight percent of each element of a formula, summing to 100.
        /// </summary>
        /// <exception cref="ArgumentException">The formula is empty, has an unknown symbol or unbalanced parentheses.</exception>
        public Dictionary<QSElement, double> ParseWeightPercentage(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                throw new ArgumentException($"The chemical formula '{formula}' is empty", nameof(formula));
            }

            int position = 0;
            var atomCounts = ParseGroup(formula, ref position);
            // ParseGroup stops at a ')', so a stray closing parenthesis is caught here; for
            // "SiO2)" parsing stops at 4.
            if (position < formula.Length)
            {
                throw new ArgumentException($"Unexpected '{formula[position]}' at {position} in the chemical formula '{formula}'", nameof(formula));
            }

            // For "SiO2", Si 1 × 28.085 and O 2 × 15.999 total 60.083, which gives Si 46.74 and O
            // 53.26.
            var weights = atomCounts.ToDictionary(o => o.Key, o => o.Value * o.Key.AtomicWeight);
            double totalWeight = weights.Values.Sum();
            return weights.ToDictionary(o => o.Key, o => 100.0 * o.Value / totalWeight);
        }

        private static Dictionary<QSElement, double> ParseGroup(string formula, ref int position)
        {
            var atomCounts = new Dictionary<QSElement, double>();
            while (position < formula.Length && formula[position] != ')')
            {
                Dictionary<QSElement, double> part;
                if (formula[position] == '(')
                {
                    position++;
                    part = ParseGroup(formula, ref position);
                    // The nested group ran to the end of the text without meeting ')', as in
                    // "Ca5(PO4".
                    if (position == formula.Length)
                    {
                        throw new ArgumentException($"Unbalanced parentheses in the chemical formula '{formula}'", nameof(formula));
                    }

                    position++;
                }
                else
                {
                    part = new Dictionary<QSElement, double> { { ParseElement(formula, ref position), 1 } };
                }

                // The count multiplies the whole group: in "Ca5(PO4)3F", P gets 1 × 3 and O gets 4
                // × 3.
                double count = ParseCount(formula, ref position);
                foreach (var atomCount in part)
                {
                    double sum;
                    // TryGetValue leaves sum at 0 for an element not seen yet, so repeats add up:
                    // "CH3COOH" gives C 2, H 4 and O 2.
                    atomCounts.TryGetValue(atomCount.Key, out sum);
                    atomCounts[atomCount.Key] = sum + atomCount.Value * count;
                }
            }

            // An empty group such as "()", or a formula that starts with ')', ends up here.
            if (atomCounts.Count == 0)
            {
                throw new ArgumentException($"No element at {position} in the chemical formula '{formula}'", nameof(formula));
            }

            return atomCounts;
        }

        private static QSElement ParseElement(string formula, ref int position)
        {
            int start = position;
            // A symbol is one uppercase letter followed by any lowercase letters, so "Co" is one
            // symbol while "CO" is C then O; any other character reads no symbol, the lookup finds
            // nothing, and the code throws.
            if (char.IsUpper(formula[position]))
            {
                position++;
                while (position < formula.Length && char.IsLower(formula[position]))
                {
                    position++;
                }
            }

            string symbol = formula.Substring(start, position - start);
            var element = QSPeriodicTable.GetElement(symbol);
            if (element == null)
            {
                throw new ArgumentException($"Unknown element '{symbol}' at {start} in the chemical formula '{formula}'", nameof(formula));
            }

            return element;
        }

        private static double ParseCount(string formula, ref int position)
        {
            int start = position;
            // Digits and dots are both taken, so "1.5" parses, but "1.2.3" fails TryParse and
            // throws.
            while (position < formula.Length && (char.IsDigit(formula[position]) || formula[position] == '.'))
            {
                position++;
            }

            if (position == start)
            {
                return 1;
            }

            double count;
            // The invariant culture keeps '.' as the decimal separator under any locale.
            if (!double.TryParse(formula.Substring(start, position - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out count))
            {
                throw new ArgumentException($"Bad count at {start} in the chemical formula '{formula}'", nameof(formula));
            }

            return count;
        }
    }
}
