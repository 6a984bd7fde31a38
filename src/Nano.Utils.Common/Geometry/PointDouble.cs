/*
 * A mutable pair of X and Y coordinates held as doubles.
 */
namespace Nano.Utils.Common.Geometry
{
    public class PointDouble
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
