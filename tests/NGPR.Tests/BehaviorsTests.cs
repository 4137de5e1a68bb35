/*
 * Checks that CanonicalDecomposition splits a matrix built from a known flip, scale, rotation and
 * offset back into those parts. It also checks that the matrix rebuilt from them is the same, and
 * that changing Scale rebuilds it with the new scale.
 */
using System;
using System.Windows;
using System.Windows.Media;
using NGPR.Behaviors;
using Xunit;

namespace NGPR.Tests
{
    public class BehaviorsTests
    {
        /// <summary>
        /// Compares each element to 9 decimal places, because sine and cosine values make exact
        /// equality fail.
        /// </summary>
        private static void AssertMatrix(Matrix expected, Matrix actual)
        {
            Assert.Equal(expected.M11, actual.M11, 9);
            Assert.Equal(expected.M12, actual.M12, 9);
            Assert.Equal(expected.M21, actual.M21, 9);
            Assert.Equal(expected.M22, actual.M22, 9);
            Assert.Equal(expected.OffsetX, actual.OffsetX, 9);
            Assert.Equal(expected.OffsetY, actual.OffsetY, 9);
        }

        [Fact]
        public void CanonicalDecompositionSplitsRotationFlipAndScaleAndRecomposes()
        {
            // Scaled (-2, 3), i.e. flipped horizontally, rotated by 30 degrees, moved by (5, -7).
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            // Rows are the images of the axes: X goes to -2·(c, s) and Y goes to 3·(-s, c), then
            // (5, -7) is added.
            var matrix = new Matrix(-2 * c, -2 * s, -3 * s, 3 * c, 5, -7);

            var decomposition = new CanonicalDecomposition(matrix);

            Assert.Equal(30, decomposition.RotationAngle, 9);
            Assert.Equal(-2, decomposition.Scale.X, 9);
            Assert.Equal(3, decomposition.Scale.Y, 9);
            AssertMatrix(matrix, decomposition.Value);

            // Keeping only the flip, as Adorner.ApplyTransform does.
            decomposition.Scale = new Vector(-1, 1);
            // With scale (-1, 1), the rows become (-c, -s) and (-s, c), and the offset stays (5,
            // -7).
            AssertMatrix(new Matrix(-c, -s, -s, c, 5, -7), decomposition.Value);

            // A flip of Y alone is the same matrix as an X flip turned by 180 degrees.
            var flipY = new Matrix(1, 0, 0, -1, 0, 0);
            var flipYDecomposition = new CanonicalDecomposition(flipY);
            // Abs is taken because +180 and -180 describe the same turn.
            Assert.Equal(180, Math.Abs(flipYDecomposition.RotationAngle), 9);
            Assert.Equal(-1, flipYDecomposition.Scale.X, 9);
            AssertMatrix(flipY, flipYDecomposition.Value);
        }
    }
}
