/*
 * Pairs an atomic number with an X-ray emission line and gives the pair value equality, so it can
 * serve as a dictionary key or set element. Equality and hashing use both fields. The class also
 * implements IEqualityComparer of itself, and its == operator routes through Equals.
 */
using System;
using System.Collections.Generic;
using Nano.Utils.Common.QSUtils;
using ElementLine = Nano.Utils.Common.QSUtils.QSElement.XrayEnergy.ElementLine;

namespace Nano.Math.SpectrumAlignment
{
    public sealed class AtomicNumberLine : IEqualityComparer<AtomicNumberLine>, IEquatable<AtomicNumberLine>
    {
        public int AtomicNumber { get; }
        public ElementLine XrayEmissionLine { get; }

        public AtomicNumberLine(int atomicNumber, ElementLine xrayEmissionLine)
        {
            AtomicNumber = atomicNumber;
            XrayEmissionLine = xrayEmissionLine;
        }


        public override string ToString()
        {
            // Looks up the element symbol, so the atomic number must be known to QSPeriodicTable.
            return $"{QSPeriodicTable.GetElement(AtomicNumber).Symbol} : {XrayEmissionLine}";
        }

        #region Equals
        public override int GetHashCode()
        {
            // XOR keeps equal pairs at equal hashes, though distinct pairs can collide.
            return AtomicNumber.GetHashCode() ^ XrayEmissionLine.GetHashCode();
        }

        public bool Equals(AtomicNumberLine other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;
            return AtomicNumber == other.AtomicNumber && XrayEmissionLine == other.XrayEmissionLine;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact type check rejects any object that is not an AtomicNumberLine before the
            // cast.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals(obj as AtomicNumberLine);


        }

        public bool Equals(AtomicNumberLine x, AtomicNumberLine y)
        {
            if (ReferenceEquals(x, y))
                return true;

            // Reaching here with x null means y is not null, so the two differ.
            if (x == null)
                return false;

            if (ReferenceEquals(this, y))
                return false;

            return x.Equals(y);
        }

        public int GetHashCode(AtomicNumberLine obj)
        {
            // Null hashes to 0 rather than throwing, which matches the comparer treating two nulls
            // as equal.
            if (obj == null)
                return 0;
            return obj.GetHashCode();
        }

        public static bool operator ==(AtomicNumberLine obj1, AtomicNumberLine obj2)
        {
            // ReferenceEquals is used instead of == so that this operator does not call itself.
            // Two nulls compare equal.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            if (ReferenceEquals(obj1, null))
            {
                return false;
            }
            if (ReferenceEquals(obj2, null))
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(AtomicNumberLine obj1, AtomicNumberLine obj2)
        {
            return !(obj1 == obj2);
        }
        #endregion

    }
}
