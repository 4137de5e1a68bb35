/*
 * Keeps a set of hit-test regions, each stored relative to an element's bounds, and reports which
 * one a pointer position falls on. Handles are added once under a unique key. Either HitTest
 * overload then walks the dictionary, asks each handle to test itself and stops at the first hit.
 * The plain overload maps relative coordinates straight into an axis-aligned element rectangle and
 * returns the handle. The matrix overload maps them through a transform, so it also covers
 * rotated, flipped or zoomed views, and it returns the key instead. Point and line radii are given
 * in pixels and divided by the zoom before comparing.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace NGPR.Adorners
{
    public class HandleHelper
    {
        /// <summary>
        /// A rectangle given as fractions of the element's size, so (0,0,1,1) maps onto the element
        /// rectangle itself.
        /// </summary>
        public class AreaHandle : Handle
        {
            public Rect RelativeRect { get; set; }

            public override bool HitTest(Point hitPoint, Rect elementRect, double viewZoom)
            {
                // Scales the fractional rectangle into element space. For example, element
                // (10,20,100,50) with RelativeRect (0.5,0,0.5,1) gives (60,20,50,50), the right
                // half. Rect.Contains counts points on the edges as inside.
                Rect scaledRect = new Rect(
                    elementRect.X + RelativeRect.X * elementRect.Width,
                    elementRect.Y + RelativeRect.Y * elementRect.Height,
                    RelativeRect.Width * elementRect.Width,
                    RelativeRect.Height * elementRect.Height);

                return scaledRect.Contains(hitPoint);
            }

            public override bool HitTest(Point hitPoint, Rect bounds, System.Windows.Media.Matrix matrix, double zoom)
            {

                // Corners go from relative to bounds space through GeometryHelper.Center, then
                // into view space through the matrix. Three mapped corners fix the possibly
                // rotated or sheared rectangle, so the fourth is not needed.
                Point topLeft = matrix.Transform(GeometryHelper.Center(bounds, RelativeRect.TopLeft));
                Point topRight = matrix.Transform(GeometryHelper.Center(bounds, RelativeRect.TopRight));
                Point bottomLeft = matrix.Transform(GeometryHelper.Center(bounds, RelativeRect.BottomLeft));

                var x = GeometryHelper.ClosestPointFractionLengthOnLineSegment(hitPoint, topLeft, topRight);
                var y = GeometryHelper.ClosestPointFractionLengthOnLineSegment(hitPoint, topLeft, bottomLeft);

                // The hit point is projected onto the top edge and onto the left edge. It counts
                // as inside only when both fractions are numbers between 0 and 1 inclusive, and a
                // NaN fraction counts as a miss.
                return !(double.IsNaN(x) || double.IsNaN(y) || x < 0 || x > 1 || y < 0 || y > 1);
            }
        }

        /// <summary>
        /// A round target at a fractional position of the element; the matrix overload also pushes
        /// it PixelDistance along Direction.
        /// </summary>
        public class PointHandle : Handle
        {
            public Point RelativePosition { get; set; }
            public Vector Direction { get; set; }
            public double PixelDistance { get; set; }
            public double PixelRadius { get; set; }

            public override bool HitTest(Point hitPoint, Rect elementRect, double viewZoom)
            {
                // The radius is divided by the zoom and then squared, so it can be compared with a
                // squared distance without a square root. For example, PixelRadius 8 at zoom 2
                // gives 4 units, compared with 16. This overload ignores Direction and
                // PixelDistance.
                double radiusSquared = PixelRadius / viewZoom;
                radiusSquared *= radiusSquared;

                Point point = new Point(
                                    elementRect.X + RelativePosition.X * elementRect.Width,
                                    elementRect.Y + RelativePosition.Y * elementRect.Height);

                return GeometryHelper.DistanceSquared(hitPoint, point) <= radiusSquared;
            }

            public override bool HitTest(Point hitPoint, Rect bounds, System.Windows.Media.Matrix matrix, double zoom)
            {
                var xAxis = GeometryHelper.Normalized(GeometryHelper.BasisX(matrix));
                var yAxis = GeometryHelper.Normalized(GeometryHelper.BasisY(matrix));

                Point point = matrix.Transform(GeometryHelper.Center(bounds, RelativePosition));
                // The offset runs along the matrix's normalized axes, so Direction (1,0) moves the
                // point along the element's own transformed x axis, following its rotation and
                // flip. The offset is not divided by zoom.
                point += PixelDistance * Direction.X * xAxis + PixelDistance * Direction.Y * yAxis;

                double radiusSquared = PixelRadius / zoom;
                radiusSquared *= radiusSquared;

                return GeometryHelper.DistanceSquared(hitPoint, point) <= radiusSquared;
            }
        }

        /// <summary>
        /// The hit area is every point within the radius of the segment between two fractional
        /// positions.
        /// </summary>
        public class LineHandle : Handle
        {
            public Point RelativePosition1 { get; set; }
            public Point RelativePosition2 { get; set; }
            public Vector Direction { get; set; }
            public double PixelDistance { get; set; }
            public double PixelRadius { get; set; }

            public override bool HitTest(Point hitPoint, Rect elementRect, double viewZoom)
            {
                double radiusSquared = PixelRadius / viewZoom;
                radiusSquared *= radiusSquared;

                Point point1 = new Point(
                                    elementRect.X + RelativePosition1.X * elementRect.Width,
                                    elementRect.Y + RelativePosition1.Y * elementRect.Height);

                Point point2 = new Point(
                                    elementRect.X + RelativePosition2.X * elementRect.Width,
                                    elementRect.Y + RelativePosition2.Y * elementRect.Height);

                // Only the bool result is used; the distance, projected point and fraction outputs
                // are discarded. As with PointHandle, this overload applies no Direction offset.
                double fraction;
                Point projectedPoint;
                double distanceSquared;
                return GeometryHelper.GetClosestPointOnLineSegment(hitPoint, point1, point2, radiusSquared,
                    out fraction, out projectedPoint, out distanceSquared);
            }

            public override bool HitTest(Point hitPoint, Rect bounds, System.Windows.Media.Matrix matrix, double zoom)
            {
                var xAxis = GeometryHelper.Normalized(GeometryHelper.BasisX(matrix));
                var yAxis = GeometryHelper.Normalized(GeometryHelper.BasisY(matrix));

                Point point = matrix.Transform(GeometryHelper.Center(bounds, RelativePosition1));
                // Both endpoints get the same offset, so the segment moves parallel to itself.
                point = point + PixelDistance * Direction.X * xAxis + PixelDistance * Direction.Y * yAxis;

                Point point2 = matrix.Transform(GeometryHelper.Center(bounds, RelativePosition2));
                point2 = point2 + PixelDistance * Direction.X * xAxis + PixelDistance * Direction.Y * yAxis;

                double radiusSquared = PixelRadius / zoom;
                radiusSquared *= radiusSquared;

                var dist = GeometryHelper.ClosestPointDistanceSquaredOnLineSegment(hitPoint, point, point2);
                return dist <= radiusSquared;
            }
        }

        /// <summary>
        /// Keyed by the caller's identifier. Dictionary.Add throws on a duplicate key, and a boxed
        /// int from the int overloads equals the same int passed to the object overloads, so the
        /// two collide.
        /// </summary>
        private Dictionary<object, Handle> _handles = new Dictionary<object, Handle>();

        public HandleHelper()
        {
        }

        /// <summary>
        /// The int overloads also copy the identifier into the handle's Identifier; the object
        /// overloads store it only as the dictionary key.
        /// </summary>
        public void AddPointHandle(int identifier, Point relativePosition, Vector direction, double pixelDistance, double pixelRadius)
        {
            _handles.Add(identifier, new PointHandle()
            {
                Identifier = identifier,
                RelativePosition = relativePosition,
                Direction = direction,
                PixelDistance = pixelDistance,
                PixelRadius = pixelRadius
            });
        }

        public void AddLineHandle(int identifier, Point relativePosition1, Point relativePosition2, Vector direction, double pixelDistance, double pixelRadius)
        {
            _handles.Add(identifier, new LineHandle()
            {
                Identifier = identifier,
                RelativePosition1 = relativePosition1,
                RelativePosition2 = relativePosition2,
                Direction = direction,
                PixelDistance = pixelDistance,
                PixelRadius = pixelRadius
            });
        }

        public void AddAreaHandle(int identifier, Rect relativeRect)
        {
            _handles.Add(identifier, new AreaHandle()
                    {
                        Identifier = identifier,
                        RelativeRect = relativeRect
                    });
        }

        public void AddPointHandle(object identifier, Point relativePosition, Vector direction, double pixelDistance, double pixelRadius)
        {
            _handles.Add(identifier, new PointHandle()
            {
                RelativePosition = relativePosition,
                Direction = direction,
                PixelDistance = pixelDistance,
                PixelRadius = pixelRadius
            });
        }

        public void AddLineHandle(object identifier, Point relativePosition1, Point relativePosition2, Vector direction, double pixelDistance, double pixelRadius)
        {
            _handles.Add(identifier, new LineHandle()
            {
                RelativePosition1 = relativePosition1,
                RelativePosition2 = relativePosition2,
                Direction = direction,
                PixelDistance = pixelDistance,
                PixelRadius = pixelRadius
            });
        }

        public void AddAreaHandle(object identifier, Rect relativeRect)
        {
            _handles.Add(identifier, new AreaHandle()
            {                
                RelativeRect = relativeRect
            });
        }

        /// <summary>
        /// Returns the first hit in the dictionary's enumeration order, or null when nothing is
        /// hit, so overlapping handles have no set precedence.
        /// </summary>
        public Handle HitTest(Point position, Rect elementRect, double viewZoom)
        {
            foreach (var keyValue in _handles)
            {
                if (keyValue.Value.HitTest(position, elementRect, viewZoom))
                {
                    return keyValue.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the overload above, this returns the key under which the hit handle was added,
        /// which is the only identifier object-keyed handles carry.
        /// </summary>
        public object HitTest(Point position, Rect bounds, System.Windows.Media.Matrix transform, double zoom)
        {
            foreach (var keyValue in _handles)
            {
                if (keyValue.Value.HitTest(position, bounds, transform, zoom))
                {
                    return keyValue.Key;
                }
            }

            return null;
        }

        public Rect Bounds { get; set; }
        public double Zoom { get; set; }
    }
}
