/*
 * Gives each unit its own double type: a sealed subclass such as VoltageKv names itself as T, and
 * Create and the operators return T, so results keep their unit.
 */
namespace Rendario.Applications.NanoMineral.Report.Types
{
    /// <summary>
    /// A double that carries its unit in its type T.
    /// </summary>
    public abstract class StronglyTypedDouble<T> where T : StronglyTypedDouble<T>, new()
    {
        /// <summary>
        /// The private setter means Create is the only place Value is set, and it is fixed
        /// afterwards.
        /// </summary>
        public double Value { get; private set; }

        public static T Create(double value)
        {
            return new T { Value = value };
        }

        public static T operator -(StronglyTypedDouble<T> left, StronglyTypedDouble<T> right)
        {
            return Create(left.Value - right.Value);
        }

        public static T operator /(StronglyTypedDouble<T> left, double right)
        {
            return Create(left.Value / right);
        }
    }

    public sealed class VoltageKv : StronglyTypedDouble<VoltageKv>
    {
    }
}
