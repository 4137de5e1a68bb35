/*
 * Static extension helpers for WPF points, vectors, rectangles, matrices and geometries. They
 * cover distances, a tolerant floating-point comparison, interpolation, projection onto segments,
 * transforming and serializing geometry, and building a smooth curve through points. The segment
 * helpers build on one another: the fractional projection feeds the clamped closest point, which
 * feeds both distance helpers. The transformed-segment variant does its own projection in
 * transformed space. IsZero and the short-length checks guard the divisions against degenerate
 * segments.
 */
using NGPR.Adorners;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace NGPR.Adorners
{
	public static class GeometryHelper
	{
		#region public static Point Center(this Rect rect, Point origin)

		/// <summary>
		/// Return the rectangle center by an specified origin value between [0,0] and [1,1].
		/// </summary>
		/// <param name="rect">Rectangle.</param>
		/// <param name="origin">Origin value.</param>
		/// <returns>Absolute center point.</returns>
		public static Point Center(this Rect rect, Point origin)
		{
			// Origin picks a relative spot inside the rectangle. For example, rect (10,20,100,50)
			// with origin (0.5,0.5) gives (60,45), and origin (1,1) gives the bottom-right corner.
			return new Point(
				rect.X + rect.Width * origin.X,
				rect.Y + rect.Height * origin.Y);
		}

		#endregion

		#region public static Vector Normalized(this Vector vector)

		public static Vector Normalized(this Vector vector)
		{
			Vector v = new Vector(vector.X, vector.Y);
			double l = v.Length;
			// A near-zero vector returns the fixed unit vector (0,1) instead of dividing by a tiny
			// length, so the result always has length 1. For example, (3,4) gives (0.6,0.8).
			if(l <= 0.0000000001)
				return new Vector(0, 1);

			return v / l;
		}

		#endregion

		#region public static bool IsClose(this double value1, double value2)
		/// <summary>
		/// Checks if value1 and value2 are close.
		/// </summary>
		/// <param name="value1">
		/// The first value.
		/// </param>
		/// <param name="value2">
		/// The second value.
		/// </param>
		/// <returns>
		/// True if value1 and value2 are close.
		/// </returns>
		public static bool IsClose(this double value1, double value2)
		{
			// Equal if they are within half a "DBL_EPSILON" (relative) from
			// each other. See:
			// http://msdn.microsoft.com/en-us/library/yy0zc7fh.aspx
			// http://floating-point-gui.de/errors/comparison/

			if(value1 == value2)
			{
				// Exact equality returns early. This also covers two equal infinities, whose
				// difference would be NaN and fail the range test below.
				return true;
			}

			// The tolerance grows with the size of both values, and the added 10 keeps it above
			// zero near 0. Because of that, IsZero accepts values within about 1.1e-15 of zero.
			double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 1.1102230246251568e-16;
			double delta = value1 - value2;
			return (-eps < delta) && (eps > delta);
		}
		#endregion

		#region public static double Dot(this Vector vector1, Vector vector2)


		public static double Dot(this Vector vector1, Vector vector2)
		{
			return vector1.X * vector2.X + vector1.Y * vector2.Y;
		}
		#endregion

		#region public static double DistanceSquared(this Point point1, Point point2)
		/// <summary>
		/// Skips the square root, which is enough when only comparing distances.
		/// </summary>
		public static double DistanceSquared(this Point point1, Point point2)
		{
			double dx = point1.X - point2.X;
			double dy = point1.Y - point2.Y;
			return dx * dx + dy * dy;
		}
		#endregion

		#region public static double Distance(this Point point1, Point point2)
		/// <summary>
		/// CropAdorner uses this on screen points to decide which resize handles fit along an edge.
		/// </summary>
		public static double Distance(this Point point1, Point point2)
		{
			double dx = point1.X - point2.X;
			double dy = point1.Y - point2.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}
		#endregion

		#region public static bool IsZero(this double value)

		[SuppressMessage(
			"Microsoft.Design", "CA1062:Validate arguments of public methods",
			Justification = "Specified value types are non-nullable!")]
		public static bool IsZero(this double value)
		{
			// Against 0 the relative tolerance reduces to the fixed bound set by the added 10 in
			// IsClose.
			return value.IsClose(0.0d);
		}

		#endregion

		#region public static Vector BasisX(this Matrix matrix)

		/// <summary>
		/// The first matrix row, which is the image of the unit X vector without translation.
		/// </summary>
		public static Vector BasisX(this Matrix matrix)
		{
			return new Vector(matrix.M11, matrix.M12);
		}

		#endregion

		#region public static Vector BasisY(this Matrix matrix)

		/// <summary>
		/// The second matrix row, which is the image of the unit Y vector without translation.
		/// </summary>
		public static Vector BasisY(this Matrix matrix)
		{
			return new Vector(matrix.M21, matrix.M22);
		}

		#endregion

		#region public static PathGeometry TransformGeometry(this Geometry geometry, Transform transform)

		/// <summary>
		/// Temporarily sets the geometry's own Transform to its existing transform followed by the
		/// given one. It copies that transformed shape into a new PathGeometry, then puts the
		/// original Transform back. The input object is modified while this runs, so a frozen
		/// geometry throws when its Transform is assigned.
		/// </summary>
		public static PathGeometry TransformGeometry(this Geometry geometry, Transform transform)
		{
			PathGeometry result = new PathGeometry();
			Transform oldTransform = geometry.Transform;
			//
			// Here we click the transform into the given geometry...
			// This step is meant to ensure as much geometry detail as possible
			// is maintained through the operation.
			//
			Matrix matrix = transform.Value;
			if(oldTransform == null || oldTransform.Value.IsIdentity)
			{
				geometry.Transform = new MatrixTransform { Matrix = matrix };
			}
			else
			{
				// Under WPF's row-vector convention, oldTransform.Value * matrix applies the
				// existing transform first and the new one second.
				geometry.Transform = new MatrixTransform { Matrix = oldTransform.Value * matrix };
			}
			//
			// ...then we add the result into a new PathGeometry.  Just adding the
			// transformed geometry (without flattening it into a PathGeometry first) will
			// often result in returning that same geometry.  This would behave badly if
			// the path we return is centered around an adorned shape.  Having a new 
			// PathGeometry that is separate from anything else is the cleanest way to
			// guarantee that we will be able to center the result visually and mutate it.
			//
			result.AddGeometry(geometry);
			//
			// Undo customization of geometry's Transform property.  After this step,
			// the given geometry object is as left as we found it.
			//
			geometry.Transform = oldTransform;

			// The returned path is a separate object. Later changes to it leave the input geometry
			// untouched.
			return result;
		}

		#endregion

		#region public static string ToAbbreviatedGeometry(this Geometry geometry)

		/// <summary>
		/// Serializes the geometry with XamlWriter, then removes the root element's opening tag
		/// that carries the WPF presentation namespace, along with the matching closing tag. Only
		/// that exact opening-tag text is removed.
		/// </summary>
		public static string ToAbbreviatedGeometry(this Geometry geometry)
		{
			//Make the code a little simpler using "as" and fallthrough semantics...
			if(geometry is StreamGeometry)
			{
				string streamText = XamlWriter.Save(geometry);
				//Strip out the surrounding tags of the StreamGeometry representation
				//since we're just going to return the path data.
				streamText = streamText.Replace("<StreamGeometry " + "xmlns=" + "\"" + "http://schemas" +
					".microsoft.com/winfx/2006/xaml/presentation" + "\"" + ">", "");
				streamText = streamText.Replace("</StreamGeometry>", "");
				return streamText;
			}
			//It's a PathGeometry or a complex non-stream geometry OR it's an unknown Geometry-derived class.

			Geometry workingGeometry = geometry as PathGeometry;
			// Geometry types other than PathGeometry are flattened first, so any curves come out
			// as line segments.
			if(workingGeometry == null)
			{
				workingGeometry = geometry.GetFlattenedPathGeometry();
			}

			string pathText = XamlWriter.Save(workingGeometry);
			//Strip out the surrounding tags.
			pathText = pathText.Replace("<PathGeometry " + "xmlns=" + "\"" + "http://schemas" +
				".microsoft.com/winfx/2006/xaml/presentation" + "\"" + ">", "");
			pathText = pathText.Replace("</PathGeometry>", "");

			return pathText;
		}

		#endregion public static string ToAbbreviatedGeometry(this Geometry geometry)

		#region public static Point Midpoint(Point lhs, Point rhs)

		/// <summary>
		/// Component-wise average, the same as Lerp with 0.5.
		/// </summary>
		public static Point Midpoint(Point lhs, Point rhs)
		{
			return new Point((lhs.X + rhs.X) / 2.0, (lhs.Y + rhs.Y) / 2.0);
		}

		#endregion

		#region public static double Lerp(this double x, double y, double s)

		/// <summary>
		/// s = 0 gives x and s = 1 gives y; values outside [0,1] extrapolate. For example, Lerp(10,
		/// 20, 0.25) = 12.5.
		/// </summary>
		public static double Lerp(this double x, double y, double s)
		{
			return x + s * (y - x);
		}

		#endregion

		#region public static Point Lerp(this Point pointA, Point pointB, double alpha)

		/// <summary>
		/// Interpolates each coordinate separately with the scalar Lerp.
		/// </summary>
		public static Point Lerp(this Point pointA, Point pointB, double alpha)
		{
			return new Point(
				Lerp(pointA.X, pointB.X, alpha),
				Lerp(pointA.Y, pointB.Y, alpha));
		}

		#endregion

		#region public static Vector Lerp(this Vector vectorA, Vector vectorB, double alpha)

		public static Vector Lerp(this Vector vectorA, Vector vectorB, double alpha)
		{
			return new Vector(
				Lerp(vectorA.X, vectorB.X, alpha),
				Lerp(vectorA.Y, vectorB.Y, alpha));
		}

		#endregion

		#region public static double ClosestPointFractionLengthOnLineSegment(Point point, Point lineStart, Point lineEnd)

		#region public static double ClosestPointFractionLengthOnLineSegment(Point point, Point lineStart, Point lineEnd)

		/// <summary>
		/// Calcule le projeté orthogonal du point sur le segment de droite.
		/// </summary>
		/// <param name="point">Le point.</param>
		/// <param name="lineStart">Le point d'origine du segment de droite.</param>
		/// <param name="lineEnd">Le point de fin du segment de droite.</param>
		/// <returns>
		/// - La valeur t. si le projeté orthogonal existe. (a_t = a + t*(b - a))
		/// - NaN si le segment de droite est dégénaré.
		/// </returns>
		/// <remarks>
		/// Algorithme type: [GG1, p. 700]
		/// </remarks>
		public static double ClosestPointFractionLengthOnLineSegment(Point point, Point lineStart, Point lineEnd)
		{
			// t is the dot product of the offset from lineStart with the segment, divided by the
			// squared length, and it is not clamped. Points beyond either end give t < 0 or t > 1.
			// For example, point (5,3) on segment (0,0)-(10,0) gives 50/100 = 0.5.
			Vector segment = lineEnd - lineStart;
			double lengthSquared = segment.LengthSquared;

			if(!lengthSquared.IsZero())
			{
				Vector delta = point - lineStart;
				return Dot(delta, segment) / lengthSquared;
			}

			// Return NaN as the values are incorrect (no line segment:
			// lineStart == lineEnd).
			return double.NaN;
		}

		#endregion

		#region public static Point ClosestPointOnLineSegment(Point point, Point lineStart, Point lineEnd)

		public static Point ClosestPointOnLineSegment(Point point, Point lineStart, Point lineEnd)
		{
			// NaN from a degenerate segment falls into the first branch and returns lineStart. t
			// is clamped so the result never leaves the segment.
			double t = ClosestPointFractionLengthOnLineSegment(point, lineStart, lineEnd);
			if(double.IsNaN(t) || t <= 0)
			{
				return lineStart;
			}
			if(t >= 1)
			{
				return lineEnd;
			}

			return Lerp(lineStart, lineEnd, t);
		}

		#endregion

		#region public static double ClosestPointDistanceOnLineSegment(Point point, Point lineStart, Point lineEnd)

		public static double ClosestPointDistanceOnLineSegment(
			Point point, Point lineStart, Point lineEnd)
		{
			// Euclidean distance to the clamped closest point, so points beyond an end measure to
			// that end.
			return Distance(point, ClosestPointOnLineSegment(point, lineStart, lineEnd));
		}

		#endregion

		#region public static double ClosestPointDistanceSquaredOnLineSegment(Point point, Point lineStart, Point lineEnd)

		public static double ClosestPointDistanceSquaredOnLineSegment(
			Point point, Point lineStart, Point lineEnd)
		{
			return DistanceSquared(point, ClosestPointOnLineSegment(point, lineStart, lineEnd));
		}

		#endregion

		#endregion public static double ClosestPointFractionLengthOnLineSegment(Point point, Point lineStart, Point lineEnd)

		#region public static bool GetClosestPointOnLineSegment(Point point, Point a, Point b, double toleranceSquared, out double resultParameter, out Point resultPoint, out double resultDistanceSquared)

		/// <summary>
		/// The same search with an identity matrix, so point, a and b all share one coordinate
		/// space.
		/// </summary>
		public static bool GetClosestPointOnLineSegment(Point point, Point a, Point b,
			double toleranceSquared, out double resultParameter, out Point resultPoint,
			out double resultDistanceSquared)
		{
			return GetClosestPointOnTransformedLineSegment(point, a, b,
				Matrix.Identity, toleranceSquared, out resultParameter, out resultPoint,
				out resultDistanceSquared);
		}

		#endregion

		#region public static bool GetClosestPointOnTransformedLineSegment(Point point, Point a, Point b, Matrix matrix, double toleranceSquared, out double resultParameter, out Point resultPoint, out double resultDistanceSquared)

		public static bool GetClosestPointOnTransformedLineSegment(
			Point point, Point a, Point b, Matrix matrix, double toleranceSquared, out double resultParameter,
			out Point resultPoint, out double resultDistanceSquared)
		{
			// Matrix.Transform on a Vector ignores translation, while on a Point it applies it.
			// The segment direction and start are therefore mapped correctly, and point is treated
			// as already being in the transformed space.
			Vector lineSegment = matrix.Transform(b - a);
			Vector delta = point - matrix.Transform(a);
			double lengthSquared = lineSegment.LengthSquared;

			// Project onto line segment.
			resultParameter = lengthSquared < 1e-10 ?
				0 : Dot(lineSegment, delta) / lengthSquared;
			// A transformed squared length under 1e-10 (length under 1e-5) gives parameter 0 and
			// returns a. Otherwise the parameter is clamped to [0,1]. resultPoint stays in the
			// untransformed coordinates of a and b.
			if(resultParameter <= 0)
			{
				resultParameter = 0;
				resultPoint = a;
			}
			else if(resultParameter >= 1)
			{
				resultParameter = 1;
				resultPoint = b;
			}
			else
			{
				resultPoint = Lerp(a, b, resultParameter);
			}

			// The distance is measured after mapping resultPoint back through the matrix, so it is
			// in the same space as point.
			Vector distance = matrix.Transform(resultPoint) - point;
			resultDistanceSquared = distance.LengthSquared;

			// Reports whether the squared distance is within toleranceSquared. All out values are
			// set either way.
			return resultDistanceSquared <= toleranceSquared;
		}

		#endregion

		#region Collections

		#region public static PathGeometry GetPathGeometryFromCatmullRomSpline(IList<Point> points, double k, bool isClosed)

		/// <summary>
		/// Emits one cubic Bezier per consecutive pair of points, with control points offset along
		/// the neighbour-to-neighbour tangent scaled by k. With isClosed, the last item is
		/// temporarily overwritten with the first, so the list must be writable and the curve ends
		/// back at points[0]. Fewer than three points give an empty figure, a start point only, or
		/// one straight line.
		/// </summary>
		public static PathGeometry GetPathGeometryFromCatmullRomSpline(
			IList<Point> points, double k, bool isClosed)
		{
			var pathGeometry = new PathGeometry();
			var pathFigure = new PathFigure();
			pathGeometry.Figures.Add(pathFigure);

			if(points.Count > 2)
			{
				// The last point is saved so the closed-curve overwrite can be undone before
				// returning.
				Point lastPoint = points[points.Count - 1];
				if(isClosed)
					points[points.Count - 1] = points[0];
				var polyBezierSegment = new PolyBezierSegment();
				pathFigure.Segments.Add(polyBezierSegment);
				pathFigure.StartPoint = points[0];
				int count = points.Count - 2;
				// The opening tangent uses points[count], the second-to-last item, as the previous
				// neighbour when closed, and points[0] itself when open.
				polyBezierSegment.Points.Add(points[0] + (points[1] - points[(isClosed ? count : 0)]) * k);
				polyBezierSegment.Points.Add(points[1] - (points[2] - points[0]) * k);
				polyBezierSegment.Points.Add(points[1]);
				// Each pass adds two control points and the end point of the cubic from points[i]
				// to points[i+1], reading one neighbour on each side.
				for(int i = 1; i < count; i++)
				{
					polyBezierSegment.Points.Add(points[i] + (points[i + 1] - points[i - 1]) * k);
					polyBezierSegment.Points.Add(points[i + 1] + (points[i] - points[i + 2]) * k);
					polyBezierSegment.Points.Add(points[i + 1]);
				}
				polyBezierSegment.Points.Add(points[count] + (points[count + 1] - points[count - 1]) * k);
				// The closing tangent wraps to points[1] when closed. When open it uses
				// points[count + 1], the final point itself.
				polyBezierSegment.Points.Add(points[count + 1] - (points[(isClosed ? 0 : count) + 1] - points[count]) * k);
				polyBezierSegment.Points.Add(points[count + 1]);
				// Restores the caller's original last point, leaving the list as it was passed in.
				if(isClosed)
					points[points.Count - 1] = lastPoint;
			}
			else if(points.Count > 0)
			{
				pathFigure.StartPoint = points[0];
				if(points.Count == 2)
					pathFigure.Segments.Add(new LineSegment { Point = points[1] });
			}

			return pathGeometry;
		}

		#endregion

		#endregion
	}
}
