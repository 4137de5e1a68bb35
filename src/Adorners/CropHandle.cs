/*
 * Defines the crop-handle vocabulary: a bit-flag set of edges, where corners and opposite-edge
 * pairs are unions of single edges, and a plain enum naming each hit region.
 */
using System;
using System.Windows;

namespace NGPR.Adorners
{
    [Flags]
    public enum HandleFlags
    {
        None = 0x0,

        Left = 0x1,
        Top = 0x2,
        Right = 0x4,
        Bottom = 0x8,

        TopLeft = Left | Top,
        LeftOrRight = Left | Right,
        TopRight = Top | Right,

        BottomLeft = Bottom | Left,
        TopOrBottom = Top | Bottom,
        BottomRight = Bottom | Right,

        All = Left | Top | Right | Bottom,

        /// <summary>
        /// Move sits above the four edge bits, so it can be combined with any of them without
        /// overlap.
        /// </summary>
        Move = 0x10
    }

    public enum CropHandleHitResult
    {
        None,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
        Move
    }
}
