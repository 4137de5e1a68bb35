/*
 * Splits an affine matrix without skew into scale, rotation and translation, applied in that
 * order: Value = Scale(Scale.X, Scale.Y) * Rotate(RotationAngle) * Translate(Translation). The
 * Y scale is kept positive, so a single flip shows as a negative X scale (a flip of both axes is a
 * rotation by 180 degrees). Uses only WindowsBase types.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace NGPR.Behaviors
{
    public class CanonicalDecomposition
    {
        public CanonicalDecomposition(Matrix matrix)
        {
            // The rows of the linear part are (sx cos, sx sin) and (-sy sin, sy cos).
            double scaleY = Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            double angle = Math.Atan2(-matrix.M21, matrix.M22);

            Scale = new Vector(matrix.M11 * Math.Cos(angle) + matrix.M12 * Math.Sin(angle), scaleY);
            RotationAngle = angle * 180 / Math.PI;
            Translation = new Vector(matrix.OffsetX, matrix.OffsetY);
        }

        /// <summary>Negative for a flip.</summary>
        public Vector Scale { get; set; }

        /// <summary>In degrees.</summary>
        public double RotationAngle { get; set; }

        public Vector Translation { get; set; }

        /// <summary>The matrix recomposed from Scale, RotationAngle and Translation.</summary>
        public Matrix Value
        {
            get
            {
                double angle = RotationAngle * Math.PI / 180;
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);

                return new Matrix(Scale.X * cos, Scale.X * sin, -Scale.Y * sin, Scale.Y * cos,
                    Translation.X, Translation.Y);
            }
        }
    }
}
