/*
 * Holds the four corners of a quadrilateral, named by their position.
 */
using System;
using Nano.Utils.Common.Geometry;

namespace Nano.Math
{
    public class QuadDouble
    {
        public PointDouble TopLeft;
        public PointDouble TopRight;
        public PointDouble BottomRight;
        public PointDouble BottomLeft;
    }
}
