/*
 * Computes a projective transform that carries the four corners of one quadrilateral onto the
 * matching corners of another, then applies it to points. The constructor builds an 8×8 linear
 * system from the corner pairs and solves it for eight coefficients. It arranges them in a 3×3
 * matrix with the last entry fixed at 1. Points are mapped in homogeneous coordinates and divided
 * by the third component.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using Nano.Utils.Common.Geometry;

namespace Nano.Math
{

    public class QuadToQuadTransformHelper
    {
        /// <summary>
        /// Rows hold the coefficients h0–h2, h3–h5 and h6, h7, 1. The matrix is set only in the
        /// constructor, and the private setters on from and to keep it matching them.
        /// </summary>
        private readonly Matrix<double> transformationMatrix;

        public QuadDouble from { get; private set; }
        public QuadDouble to { get; private set; }

        public QuadToQuadTransformHelper(QuadDouble from, QuadDouble to)
        {
            this.from = from;
            this.to = to;
            transformationMatrix = CalculateTransformationMatrix();
        }

        private Matrix<double> CalculateTransformationMatrix()
        {
            var linearEquations = SetupQuadToQuadLinearEquationMatrices();
            // Item1 is the 8×8 coefficient matrix and Item2 the 8×1 right-hand side. There is no
            // unique solution when the corners are degenerate, for example three collinear
            // corners.
            var coefficientMatrix = linearEquations.Item1.Solve(linearEquations.Item2);
            // Reshapes the 8×1 solution column into the 3×3 transform, fixing the scale by setting
            // the last entry to 1.
            var newCoefficientMatrix = Matrix<double>.Build.DenseOfArray(new[,]
            {
                {coefficientMatrix.At(0, 0), coefficientMatrix.At(1, 0), coefficientMatrix.At(2, 0)},
                {coefficientMatrix.At(3, 0), coefficientMatrix.At(4, 0), coefficientMatrix.At(5, 0)},
                {coefficientMatrix.At(6, 0), coefficientMatrix.At(7, 0), 1}
            });
            return newCoefficientMatrix;
        }

        public PointDouble GetRectStageCoordinateFromPixelCoordinate(PointDouble pixelCoordinate)
        {
            var inputMatrix = Matrix<double>.Build.DenseOfArray(new double[,] 
            {
                {pixelCoordinate.X},
                {pixelCoordinate.Y},
                {1}
            });

            // If from equals to, the solution is the identity, so (3,4,1) maps to (3,4,1) and the
            // point stays (3,4).
            var outputMatrix = transformationMatrix.Multiply(inputMatrix);
            // Dividing by the third component turns the homogeneous result back into a plane
            // point. For affine mappings that component is 1.
            var pointInStageCoords = new PointDouble
            {
                X = outputMatrix.At(0, 0) / outputMatrix.At(2, 0),
                Y = outputMatrix.At(1, 0) / outputMatrix.At(2, 0)
            };

            return pointInStageCoords;
        }

        private Tuple<Matrix<double>, Matrix<double>> SetupQuadToQuadLinearEquationMatrices()
        {
            var outputQuad = GenerateOutputQuadMap();
            var inputQuad = GenerateInputQuadMap();
            // The order matters: Solve treats the first item as the matrix A and the second as the
            // right-hand side b.
            return Tuple.Create(inputQuad, outputQuad);
        }

        private Matrix<double> GenerateInputQuadMap()
        {
            var fromTopLeft = from.TopLeft;
            var fromTopRight = from.TopRight;
            var fromBottomRight = from.BottomRight;
            var fromBottomLeft = from.BottomLeft;
            var topLeft = to.TopLeft;
            var topRight = to.TopRight;
            var bottomRight = to.BottomRight;
            var bottomLeft = to.BottomLeft;
            // Each corner pair gives two rows. Rearranging x' = (h0x+h1y+h2)/(h6x+h7y+1) gives
            // h0x+h1y+h2−h6·x·x'−h7·y·x' = x', and y' gives the same form with h3–h5.
            return Matrix<double>.Build.DenseOfArray(new[,]
            {
                {fromTopLeft.X, fromTopLeft.Y, 1, 0, 0, 0, -fromTopLeft.X * topLeft.X, -fromTopLeft.Y * topLeft.X},
                {0, 0, 0, fromTopLeft.X, fromTopLeft.Y, 1, -fromTopLeft.X * topLeft.Y, -fromTopLeft.Y * topLeft.Y},

                {fromTopRight.X, fromTopRight.Y, 1, 0, 0, 0, -fromTopRight.X * topRight.X, -fromTopRight.Y * topRight.X},
                {0, 0, 0, fromTopRight.X, fromTopRight.Y, 1, -fromTopRight.X * topRight.Y, -fromTopRight.Y * topRight.Y},


                {
                    fromBottomRight.X, fromBottomRight.Y, 1, 0, 0, 0, -fromBottomRight.X * bottomRight.X,
                    -fromBottomRight.Y * bottomRight.X
                },
                {
                    0, 0, 0, fromBottomRight.X, fromBottomRight.Y, 1, -fromBottomRight.X * bottomRight.Y,
                    -fromBottomRight.Y * bottomRight.Y
                },

                {fromBottomLeft.X, fromBottomLeft.Y, 1, 0, 0, 0, -fromBottomLeft.X * bottomLeft.X, -fromBottomLeft.Y * bottomLeft.X},
                {0, 0, 0, fromBottomLeft.X, fromBottomLeft.Y, 1, -fromBottomLeft.X * bottomLeft.Y, -fromBottomLeft.Y * bottomLeft.Y},
            });
        }

        private Matrix<double> GenerateOutputQuadMap()
        {
            // Rows follow the input matrix: corners in the order TL, TR, BR, BL, each with x
            // before y.
            return Matrix<double>.Build.DenseOfArray(new double[,]
            {
                {to.TopLeft.X},
                {to.TopLeft.Y},
                {to.TopRight.X},
                {to.TopRight.Y},
                {to.BottomRight.X},
                {to.BottomRight.Y},
                {to.BottomLeft.X},
                {to.BottomLeft.Y},
            });
        }
    }
}
