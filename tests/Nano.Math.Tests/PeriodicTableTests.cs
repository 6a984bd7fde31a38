/*
 * Checks formula parsing into weight percentages, rejection of malformed formulas with the formula
 * quoted in the message, and periodic-table lookups by atomic number.
 */
using System;
using System.Linq;
using Nano.Utils.Common.QSUtils;
using Xunit;

namespace Nano.Math.Tests
{
    public class PeriodicTableTests
    {
        private static string[] Parse(string formula)
        {
            // Each element becomes "Symbol percent" to two places, in order of first appearance.
            return new ChemicalFormulaParser().ParseWeightPercentage(formula).Select(o => $"{o.Key.Symbol} {o.Value:F2}").ToArray();
        }

        [Fact]
        public void FormulaGivesTheWeightPercentOfEachElement()
        {
            Assert.Equal(new[] { "Fe 69.94", "O 30.06" }, Parse("Fe2O3"));
            Assert.Equal(new[] { "Ca 39.74", "P 18.43", "O 38.07", "F 3.77" }, Parse("Ca5(PO4)3F"));
            // Repeated elements, such as Al inside and outside the brackets, merge into one entry.
            // Subscripts may be fractional, so Fe0.5O0.5 weighs equal moles of each.
            Assert.Equal(new[] { "K 9.82", "Al 20.32", "Si 21.15", "O 48.20", "H 0.51" }, Parse("KAl2(AlSi3O10)(OH)2"));
            Assert.Equal(new[] { "C 40.00", "H 6.71", "O 53.28" }, Parse("CH3COOH"));
            Assert.Equal(new[] { "Fe 77.73", "O 22.27" }, Parse("Fe0.5O0.5"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("Xx2O")]
        [InlineData("Ca5(PO4")]
        [InlineData("SiO2)")]
        public void FormulaThatDoesNotParseIsRejected(string formula)
        {
            Assert.Contains($"'{formula}'", Assert.Throws<ArgumentException>(() => new ChemicalFormulaParser().ParseWeightPercentage(formula)).Message);
        }

        [Fact]
        public void PeriodicTableHoldsTheElementLines()
        {
            var iron = QSPeriodicTable.GetElement(26);
            Assert.Equal("Fe", iron.Symbol);
            // Line energies are in eV, in K-alpha, K-beta, L-alpha order.
            Assert.Equal(new[] { 6403.8, 7058.0, 705.0 }, new[] { QSElement.XrayEnergy.ElementLine.A, QSElement.XrayEnergy.ElementLine.B, QSElement.XrayEnergy.ElementLine.L }.Select(l => iron.Energy.GetEnergies(l).DefaultValue));
            // The table reaches uranium, number 92.
            Assert.Equal("U", QSPeriodicTable.GetElement(92).Symbol);
        }
    }
}
