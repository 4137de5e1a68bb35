/*
 * Draws an editable crop rectangle over the adorned element and turns mouse drags into new values
 * of Rect. Rect and _bounds are kept in picture units. Every render and mouse handler multiplies
 * them by a screen-per-picture factor k, taken from RenderSize and _bounds. The constructor
 * registers nine handles in unit-square coordinates with a HandleHelper, which hit-tests them
 * against the scaled selection. A left press on a handle records the start point and start
 * rectangle and captures the mouse. Each move then rebuilds Rect from that start state plus a
 * clamped offset, and the release ends the drag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NGPR.Adorners
{
	/// <summary>
	/// Provides a crop rectangle editing tool.
	/// </summary>
	public class CropAdorner : Adorner
	{
		#region public static readonly DependencyProperty RectProperty =

		/// <summary>
		/// The default is an empty Rect. The change callback sends every new value, whether set in
		/// code or by a drag, to OnRectChanged. WPF runs the callback only when the value actually
		/// differs, so setting an equal Rect raises nothing.
		/// </summary>
		public static readonly DependencyProperty RectProperty =
			DependencyProperty.Register("Rect",
				typeof(Rect),
				typeof(CropAdorner),
				new FrameworkPropertyMetadata(new Rect(), OnRectPropertyChanged));

		#endregion

		#region public event RoutedPropertyChangedEventHandler<Rect> RectChanged;

		/// <summary>
		/// Raised with the old and new rectangles in picture units. During a drag it can fire once
		/// per mouse move, but only when the rounded result changes the rectangle.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Rect> RectChanged;

		#endregion

		#region public Rect Rect { get; set; }

		public Rect Rect
		{
			get { return (Rect) GetValue(RectProperty); }
			set { SetValue(RectProperty, value); }
		}

		/// <summary>
		/// The static callback only casts the owner and forwards to the instance method, so derived
		/// classes can hook changes by overriding OnRectChanged.
		/// </summary>
		private static void OnRectPropertyChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			CropAdorner cropAdorner = (CropAdorner) d;
			cropAdorner.OnRectChanged((Rect) e.OldValue, (Rect) e.NewValue);
		}

		/// <summary>
		/// Builds the routed args first, then invokes the event only when it has subscribers.
		/// </summary>
		protected virtual void OnRectChanged(Rect oldValue, Rect newValue)
		{
			RoutedPropertyChangedEventArgs<Rect> args =
				new RoutedPropertyChangedEventArgs<Rect>(oldValue, newValue);
			if (RectChanged != null)
				RectChanged(this, args);
		}

		#endregion

		#region public CropAdorner(UIElement adornedElement, Rect bounds, Rect rect)

		/// <summary>
		/// bounds is the picture extent and rect the starting selection, both in picture units.
		/// Rect is assigned before _handleHelper exists, so any override of OnRectChanged runs
		/// while the helper is still null. At that point no RectChanged subscriber can be attached
		/// yet.
		/// </summary>
		public CropAdorner(UIElement adornedElement, Rect bounds, Rect rect)
			: base(adornedElement)
		{
			_bounds = bounds;
			Rect = rect;
			_handleHelper = new HandleHelper();

			// Shared size value handed to every point and line handle, with a zero passed just
			// before it in each call.
			const int handleSize = 15;

			// Handle positions are fractions of the selection: (0,0) is its top-left and (1,1) its
			// bottom-right. This lets the same handles follow whatever scaled rectangle HitTest
			// receives. Each vector points away from the selection at that corner.
			_handleHelper.AddPointHandle(
				CropHandleHitResult.TopLeft,
				new Point(0, 0), new Vector(-1, -1), 0, handleSize);
			_handleHelper.AddPointHandle(
				CropHandleHitResult.TopRight,
				new Point(1, 0), new Vector(+1, -1), 0, handleSize);
			_handleHelper.AddPointHandle(
				CropHandleHitResult.BottomLeft,
				new Point(0, 1), new Vector(-1, +1), 0, handleSize);
			_handleHelper.AddPointHandle(
				CropHandleHitResult.BottomRight,
				new Point(1, 1), new Vector(+1, +1), 0, handleSize);
			// Side handles are given as segments running along the whole edge, from one corner of
			// the unit square to the next, each with an outward unit vector.
			_handleHelper.AddLineHandle(
				CropHandleHitResult.Top,
				new Point(0, 0), new Point(1, 0), new Vector(0, -1), 0, handleSize);
			_handleHelper.AddLineHandle(
				CropHandleHitResult.Left,
				new Point(0, 0), new Point(0, 1), new Vector(-1, 0), 0, handleSize);
			_handleHelper.AddLineHandle(
				CropHandleHitResult.Right,
				new Point(1, 0), new Point(1, 1), new Vector(+1, 0), 0, handleSize);
			_handleHelper.AddLineHandle(
				CropHandleHitResult.Bottom,
				new Point(0, 1), new Point(1, 1), new Vector(0, +1), 0, handleSize);
			// The move handle covers the entire unit square, so it overlaps every corner and side
			// handle registered before it.
			_handleHelper.AddAreaHandle(
				CropHandleHitResult.Move,
				new Rect(0, 0, 1, 1));
		}

		#endregion

		#region protected override void OnRender(DrawingContext dc)

		/// <summary>
		/// Paints, in order: a transparent fill over the whole RenderSize so the adorner receives
		/// mouse hits everywhere, the dimmed mask outside the selection, the border, the grey grid,
		/// the dashed thirds lines, and the handles. Each layer is drawn over the previous one.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			const double r = 0.5;

			// FindResource throws when the key is missing. The as-cast gives null when the
			// resource is not a Brush, and since the handles are later drawn with a null pen, they
			// then paint nothing.
			Brush accentBrush = Application.Current.FindResource("AccentBrush") as Brush;

			//Calcul les position sur l'écran
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(this.RenderSize));

			// Screen pixels per picture unit for each axis.
			double kx = this.RenderSize.Width / _bounds.Width;
			double ky = this.RenderSize.Height / _bounds.Height;
			// With r = 0.5 this works out to ky. For example, a 400-pixel-high render of a
			// 2000-unit-high picture gives k = 0.2, and k scales both X and Y below.
			double k = (ky + ky) * r;

			Pen penGrid = new Pen(new SolidColorBrush(Color.FromArgb(128, 128, 128, 128)), 1);
			Pen penRuleOfThird = new Pen(Brushes.White, 1);
			penRuleOfThird.DashStyle = new DashStyle(new double[] { 5 }, 0);

			// Handle shapes in screen pixels: w is the arm or bar length and h the thickness.
			double w = 20;
			double h = 5;

			// The selection's corners in screen coordinates, used by the border, grid and handle
			// code.
			Point ptTopLeft = new Point(Rect.Left * k, Rect.Top * k);
			Point ptTopRight = new Point(Rect.Right * k, Rect.Top * k);
			Point ptBottomRight = new Point(Rect.Right * k, Rect.Bottom * k);
			Point ptBottomLeft = new Point(Rect.Left * k, Rect.Bottom * k);

			//Création d'un masque d'arrière-plan
			GeometryGroup maskGroup = new GeometryGroup();
			// Two rectangles in a GeometryGroup use its default EvenOdd fill rule. The selection
			// therefore cuts a hole in the full area, and the clip covers only what lies outside
			// the crop.
			maskGroup.Children.Add(new RectangleGeometry(new Rect(RenderSize)));
			maskGroup.Children.Add(new RectangleGeometry(new Rect(Rect.Left * k, Rect.Top * k, Rect.Width * k, Rect.Height * k)));

			//Effacement de l'arrière-plan
			dc.PushClip(maskGroup);
			// Half-transparent black drawn through that clip darkens everything except the
			// selection.
			dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(127, 0, 0, 0)), null, new Rect(this.RenderSize));
			dc.Pop();

			//Affiche les bordures de la sélection
			dc.DrawLine(penGrid, ptTopLeft, ptTopRight);
			dc.DrawLine(penGrid, ptTopRight, ptBottomRight);
			dc.DrawLine(penGrid, ptBottomRight, ptBottomLeft);
			dc.DrawLine(penGrid, ptBottomLeft, ptTopLeft);

			Brush brushAnchor = accentBrush;
			Pen penAnchor = null;

			// The full top and left edges as vectors. Stepping i/3 along them gives lines at 0,
			// 1/3, 2/3 and the whole length, so the outer edges are redrawn as part of the grid.
			Vector dirX = ptTopRight - ptTopLeft;
			Vector dirY = ptBottomLeft - ptTopLeft;
			for(int i = 0; i <= 3; i++)
			{
				dc.DrawLine(penGrid, ptTopLeft + dirY * i / 3, ptTopRight + dirY * i / 3);
				for(int j = 0; j <= 3; j++)
					dc.DrawLine(penGrid, ptTopLeft + dirX * j / 3, ptBottomLeft + dirX * j / 3);
			}

			// The same positions are drawn again with the white dashed pen, which lands on top of
			// the grey lines.
			for(int i = 0; i <= 3; i++)
			{
				dc.DrawLine(penRuleOfThird, ptTopLeft + dirY * i / 3, ptTopRight + dirY * i / 3);
				for(int j = 0; j <= 3; j++)
					dc.DrawLine(penRuleOfThird, ptTopLeft + dirX * j / 3, ptBottomLeft + dirX * j / 3);
			}

			//Dessine les poignées de redimensionnement
			dirX.Normalize();
			// Both edge vectors become unit length, so handle shapes keep a fixed pixel size
			// however large the selection is drawn.
			dirY.Normalize();

			// top|bottom handles
			if(GeometryHelper.Distance(ptTopLeft, ptTopRight) >= 3 * w)
			{
				// Side bars appear only when the edge is at least 3 * w = 60 pixels long. Each is
				// centred on the edge midpoint and extends h pixels inward, because the second
				// axis passed points into the selection.
				dc.DrawGeometry(brushAnchor, penAnchor, GetSideHandleGeometry(
					ptTopLeft + (ptTopRight - ptTopLeft) * 0.5, dirX, dirY, w, h));
				dc.DrawGeometry(brushAnchor, penAnchor, GetSideHandleGeometry(
					ptBottomLeft + (ptBottomRight - ptBottomLeft) * 0.5, dirX, -dirY, w, h));
			}

			// left|right handles
			if(GeometryHelper.Distance(ptTopLeft, ptBottomLeft) >= 3 * w)
			{
				// The same rule applies vertically: the right and left bars need a height of at
				// least 60 pixels. Passing -dirX and dirX turns each bar inward.
				dc.DrawGeometry(brushAnchor, penAnchor, GetSideHandleGeometry(
					ptTopRight + (ptBottomRight - ptTopRight) * 0.5, dirY, -dirX, w, h));
				dc.DrawGeometry(brushAnchor, penAnchor, GetSideHandleGeometry(
					ptTopLeft + (ptBottomLeft - ptTopLeft) * 0.5, dirY, dirX, w, h));
			}

			// top|right|bottom|left corner handles
			if(GeometryHelper.Distance(ptTopLeft, ptTopRight) >= 2 * w &&
				GeometryHelper.Distance(ptTopLeft, ptBottomLeft) >= 2 * w)
			{
				// The top-right and bottom-left corners need both sides to be at least 2 * w = 40
				// pixels. The top-left and bottom-right corners below are drawn at every size.
				dc.DrawGeometry(brushAnchor, penAnchor, GetCornerHandleGeometry(ptTopRight, -dirX, dirY, w, h));
				dc.DrawGeometry(brushAnchor, penAnchor, GetCornerHandleGeometry(ptBottomLeft, dirX, -dirY, w, h));
			}
			dc.DrawGeometry(brushAnchor, penAnchor, GetCornerHandleGeometry(ptTopLeft, dirX, dirY, w, h));
			dc.DrawGeometry(brushAnchor, penAnchor, GetCornerHandleGeometry(ptBottomRight, -dirX, -dirY, w, h));
		}

		/// <summary>
		/// Builds a closed, filled L-shape with arms of length W along vx and vy, each w thick.
		/// Callers pass their w and h as W and w. For example, at (0,0) with unit axes, W = 20 and
		/// w = 5 give vertices (0,0), (20,0), (20,5), (5,5), (5,20), (0,20).
		/// </summary>
		StreamGeometry GetCornerHandleGeometry(Point point, Vector vx, Vector vy, double W, double w)
		{
			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext context = geometry.Open())
			{
				context.BeginFigure(point, true, true);
				context.LineTo(point + vx * W, true, false);
				context.LineTo(point + vx * W + vy * w, true, false);
				context.LineTo(point + vx * w + vy * w, true, false);
				context.LineTo(point + vx * w + vy * W, true, false);
				context.LineTo(point + vy * W, true, false);
			}

			return geometry;
		}

		/// <summary>
		/// Builds a closed bar W long along vx, centred on point, reaching w along vy from the edge
		/// line. For example, W = 20 and w = 5 at (50,0) with axes (1,0) and (0,1) give corners
		/// (60,0), (60,5), (40,5), (40,0).
		/// </summary>
		StreamGeometry GetSideHandleGeometry(Point point, Vector vx, Vector vy, double W, double w)
		{
			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext context = geometry.Open())
			{
				context.BeginFigure(point + vx * W * 0.5, true, true);
				context.LineTo(point + vx * W * 0.5 + vy * w, true, false);
				context.LineTo(point - vx * W * 0.5 + vy * w, true, false);
				context.LineTo(point - vx * W * 0.5, true, false);
			}

			return geometry;
		}


		#endregion

		#region protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)

		/// <summary>
		/// Clears any earlier drag state, then hit-tests the press against the selection scaled to
		/// screen units. The matrix and zoom passed are neutral because that rectangle is already
		/// scaled by k. A press outside every handle leaves _handle at None, so later moves only
		/// update the cursor.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			_handle = CropHandleHitResult.None;

			double kx = this.RenderSize.Width / _bounds.Width;
			double ky = this.RenderSize.Height / _bounds.Height;
			double k = (ky + ky) * 0.5;

			Point hitPoint = e.GetPosition(this);
			object hitResult = _handleHelper.HitTest(hitPoint,
				new Rect(Rect.X * k, Rect.Y * k, Rect.Width * k, Rect.Height * k),
				Matrix.Identity, 1);
			// Only CropHandleHitResult values start a drag. Any other result, including null,
			// leaves the press to the base handler.
			if(hitResult is CropHandleHitResult)
			{
				// The start point and start rectangle are what OnMouseMove measures from.
				// Capturing the mouse keeps moves and the release arriving even when the pointer
				// leaves the adorner.
				_startPosition = hitPoint;
				_startRect = Rect;
				_handle = (CropHandleHitResult) hitResult;
				CaptureMouse();
				e.Handled = true;
			}

			base.OnMouseLeftButtonDown(e);
		}

		#endregion

		#region protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)

		/// <summary>
		/// Ends a drag only if a press on a handle started one: capture is released and _handle
		/// cleared. A release without a drag passes through unhandled.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if(_handle != CropHandleHitResult.None)
			{
				ReleaseMouseCapture();
				_handle = CropHandleHitResult.None;
				e.Handled = true;
			}

			base.OnMouseLeftButtonUp(e);
		}

		#endregion

		#region protected override void OnMouseMove(MouseEventArgs e)

		/// <summary>
		/// First sets the cursor from a fresh hit test on every move, then, during a drag, rebuilds
		/// Rect. Every move measures from _startPosition and _startRect, not from the previous
		/// move, so rounding does not pile up over a long drag.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// The smallest size a drag produces, in picture units. A side already shorter than
			// this can grow but cannot shrink further, because its shrink limit becomes 0.
			const double MinWidth = 16;
			const double MinHeight = 16;

			double kx = this.RenderSize.Width / _bounds.Width;
			double ky = this.RenderSize.Height / _bounds.Height;
			double k = (ky + ky) * 0.5;

			// update mouse cursor if over a resize handle
			Point hitPoint = e.GetPosition(this);
			object hitResult = _handleHelper.HitTest(hitPoint,
				new Rect(Rect.X * k, Rect.Y * k, Rect.Width * k, Rect.Height * k),
				Matrix.Identity, 1);
			// The cursor is changed only when the hit test returns a handle value; otherwise it is
			// left as it was.
			if(hitResult is CropHandleHitResult)
			{
				CropHandleHitResult handle = (CropHandleHitResult) hitResult;
				switch(handle)
				{
					case CropHandleHitResult.TopLeft:
						Mouse.SetCursor(Cursors.SizeNWSE);
						break;
					case CropHandleHitResult.Top:
						Mouse.SetCursor(Cursors.SizeNS);
						break;
					case CropHandleHitResult.TopRight:
						Mouse.SetCursor(Cursors.SizeNESW);
						break;
					case CropHandleHitResult.Left:
						Mouse.SetCursor(Cursors.SizeWE);
						break;
					case CropHandleHitResult.Right:
						Mouse.SetCursor(Cursors.SizeWE);
						break;
					case CropHandleHitResult.BottomLeft:
						Mouse.SetCursor(Cursors.SizeNESW);
						break;
					case CropHandleHitResult.Bottom:
						Mouse.SetCursor(Cursors.SizeNS);
						break;
					case CropHandleHitResult.BottomRight:
						Mouse.SetCursor(Cursors.SizeNWSE);
						break;
					case CropHandleHitResult.Move:
						Mouse.SetCursor(Cursors.SizeAll);
						break;
					default:
						Mouse.SetCursor(Cursors.Arrow);
						break;
				}
			}

			if(_handle != CropHandleHitResult.None)
			{
				// retrieve mouse position and apply
				// limits to restrain points inside _bounds
				Point point = e.GetPosition(this);
				// The screen offset becomes whole picture units. For example, a 47-pixel move at k
				// = 0.2 gives 235 units, and Math.Round sends halves to the even neighbour (2.5
				// becomes 2).
				Vector delta = point - _startPosition;
				delta /= k;
				delta.X = Math.Round(delta.X);
				delta.Y = Math.Round(delta.Y);
				switch(_handle)
				{
					// Keeps the top edge at Y >= 0 and the height at least MinHeight. For example,
					// a start of Y = 100 and height 50 limits the offset to [-100, 34]. The top
					// can then rise to 0, or drop to 134 and leave a height of 16.
					case CropHandleHitResult.Top:
						delta.Y = Math.Max(-_startRect.Y, delta.Y);
						delta.Y = Math.Min(Math.Max(0, _startRect.Height - MinHeight), delta.Y);
						Rect = new Rect(
							_startRect.X, _startRect.Y + delta.Y,
							_startRect.Width, _startRect.Height - delta.Y);
						InvalidateVisual();
						break;
					// The horizontal mirror of Top: X stays >= 0 and the width stays at least
					// MinWidth.
					case CropHandleHitResult.Left:
						delta.X = Math.Max(-_startRect.X, delta.X);
						delta.X = Math.Min(Math.Max(0, _startRect.Width - MinWidth), delta.X);
						Rect = new Rect(
							_startRect.X + delta.X, _startRect.Y,
							_startRect.Width - delta.X, _startRect.Height);
						InvalidateVisual();
						break;
					// The lower limit shrinks the width down to MinWidth, and the upper limit
					// keeps Right within _bounds.Right. For example, a start of X = 100 and width
					// 200 inside 1000-wide bounds at 0 allows [-184, 700].
					case CropHandleHitResult.Right:
						delta.X = Math.Max(-Math.Max(0, _startRect.Width - MinWidth), delta.X);
						delta.X = Math.Min(_bounds.Right - _startRect.Right, delta.X);
						Rect = new Rect(
							_startRect.X, _startRect.Y,
							_startRect.Width + delta.X, _startRect.Height);
						InvalidateVisual();
						break;
					// The vertical counterpart of Right, capped by _bounds.Bottom.
					case CropHandleHitResult.Bottom:
						delta.Y = Math.Max(-Math.Max(0, _startRect.Height - MinHeight), delta.Y);
						delta.Y = Math.Min(_bounds.Bottom - _startRect.Bottom, delta.Y);
						Rect = new Rect(
							_startRect.X, _startRect.Y,
							_startRect.Width, _startRect.Height + delta.Y);
						InvalidateVisual();
						break;
					// Each axis is clamped on its own, so a drag into a corner slides the
					// rectangle along the border instead of stopping it. The size never changes.
					case CropHandleHitResult.Move:
						delta.X = Math.Max(-_startRect.X, delta.X);
						delta.X = Math.Min(_bounds.Right - _startRect.Right, delta.X);
						delta.Y = Math.Max(-_startRect.Y, delta.Y);
						delta.Y = Math.Min(_bounds.Bottom - _startRect.Bottom, delta.Y);
						Rect = new Rect(
							_startRect.X + delta.X, _startRect.Y + delta.Y,
							_startRect.Width, _startRect.Height);
						InvalidateVisual();
						break;
					// Corner handles combine, on each axis independently, the same clamps used by
					// the matching side handles.
					case CropHandleHitResult.BottomLeft:
						delta.X = Math.Max(-_startRect.X, delta.X);
						delta.X = Math.Min(Math.Max(0, _startRect.Width - MinWidth), delta.X);
						delta.Y = Math.Max(-Math.Max(0, _startRect.Height - MinHeight), delta.Y);
						delta.Y = Math.Min(_bounds.Bottom - _startRect.Bottom, delta.Y);
						Rect = new Rect(
							_startRect.X + delta.X, _startRect.Y,
							_startRect.Width - delta.X, _startRect.Height + delta.Y);
						InvalidateVisual();
						break;
					case CropHandleHitResult.TopLeft:
						delta.X = Math.Max(-_startRect.X, delta.X);
						delta.X = Math.Min(Math.Max(0, _startRect.Width - MinWidth), delta.X);
						delta.Y = Math.Max(-_startRect.Y, delta.Y);
						delta.Y = Math.Min(Math.Max(0, _startRect.Height - MinHeight), delta.Y);
						Rect = new Rect(
							_startRect.X + delta.X, _startRect.Y + delta.Y,
							_startRect.Width - delta.X, _startRect.Height - delta.Y);
						InvalidateVisual();
						break;
					case CropHandleHitResult.TopRight:
						delta.X = Math.Max(-Math.Max(0, _startRect.Width - MinWidth), delta.X);
						delta.X = Math.Min(_bounds.Right - _startRect.Right, delta.X);
						delta.Y = Math.Max(-_startRect.Y, delta.Y);
						delta.Y = Math.Min(Math.Max(0, _startRect.Height - MinHeight), delta.Y);
						Rect = new Rect(
							_startRect.X, _startRect.Y + delta.Y,
							_startRect.Width + delta.X, _startRect.Height - delta.Y);
						InvalidateVisual();
						break;
					case CropHandleHitResult.BottomRight:
						delta.X = Math.Max(-Math.Max(0, _startRect.Width - MinWidth), delta.X);
						delta.X = Math.Min(_bounds.Right - _startRect.Right, delta.X);
						delta.Y = Math.Max(-Math.Max(0, _startRect.Height - MinHeight), delta.Y);
						delta.Y = Math.Min(_bounds.Bottom - _startRect.Bottom, delta.Y);
						Rect = new Rect(
							_startRect.X, _startRect.Y,
							_startRect.Width + delta.X, _startRect.Height + delta.Y);
						InvalidateVisual();
						break;
					case CropHandleHitResult.None:
						break;
				}
				e.Handled = true;
			}

			base.OnMouseMove(e);
		}

		#endregion

		/// <summary>
		/// The picture extent in picture units. Its size sets the screen scale, and its Right and
		/// Bottom cap drags toward the lower right.
		/// </summary>
		private Rect _bounds;
		/// <summary>
		/// Holds the nine handles registered in the constructor, in unit-square coordinates.
		/// </summary>
		private HandleHelper _handleHelper;
		/// <summary>
		/// The handle being dragged, or None when no drag is active. It is set on press and cleared
		/// on release.
		/// </summary>
		private CropHandleHitResult _handle;
		/// <summary>
		/// The press point in screen units and the value of Rect at press time. Every move of the
		/// drag measures from these.
		/// </summary>
		private Point _startPosition;
		private Rect _startRect;
	}
}
