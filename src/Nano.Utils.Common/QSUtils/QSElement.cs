namespace Nano.Utils.Common.QSUtils
{
    /// <summary>
    /// An X-ray emission line.
    /// </summary>
    public interface ILine
    {
        /// <summary>
        /// The line's energy in eV, NaN where the element has no such line.
        /// </summary>
        double DefaultValue { get; }
    }

    /// <summary>
    /// An element of the periodic table.
    /// </summary>
    public sealed class QSElement
    {
        public QSElement(int atomicNumber, string symbol, double atomicWeight, double kAlphaEv, double kBetaEv, double lAlphaEv)
        {
            AtomicNumber = atomicNumber;
            Symbol = symbol;
            AtomicWeight = atomicWeight;
            Energy = new XrayEnergy(kAlphaEv, kBetaEv, lAlphaEv);
        }

        public int AtomicNumber { get; }

        public string Symbol { get; }

        /// <summary>
        /// The standard atomic weight.
        /// </summary>
        public double AtomicWeight { get; }

        public XrayEnergy Energy { get; }

        /// <summary>
        /// The element's X-ray emission energies.
        /// </summary>
        public sealed class XrayEnergy
        {
            public enum ElementLine
            {
                /// <summary>K-alpha</summary>
                A,

                /// <summary>K-beta</summary>
                B,

                /// <summary>L-alpha</summary>
                L,
            }

            private readonly Line[] lines;

            internal XrayEnergy(double kAlphaEv, double kBetaEv, double lAlphaEv)
            {
                lines = new[] { new Line(kAlphaEv), new Line(kBetaEv), new Line(lAlphaEv) };
            }

            public ILine GetEnergies(ElementLine line) => lines[(int)line];

            private sealed class Line : ILine
            {
                public Line(double defaultValue)
                {
                    DefaultValue = defaultValue;
                }

                public double DefaultValue { get; }
            }
        }
    }
}
