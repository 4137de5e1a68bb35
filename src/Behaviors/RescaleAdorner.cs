/*
 * An adorner whose template supplies eight edge and corner handles lets the user drag to rescale
 * the adorned element by replacing its RenderTransform. Pressing a handle captures the mouse, and
 * Init records the current transform, its inverse, the pointer position in untransformed
 * coordinates, the scale and the render size. Each later mouse move turns the pointer's distance
 * from that start point into a scale factor and prepends it, with an optional translation, to the
 * recorded matrix, so moves never add up. Options come from the attached RescaleBehavior; Shift
 * forces the aspect ratio and Alt forces scaling about the centre. The behavior is told when a
 * drag starts, on each effective change and when capture is lost.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NGPR.Behaviors
{
    #region Using Directives
    #endregion

    [TemplatePart(Name = RescaleAdorner.TopThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.BottomThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.LeftThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.RightThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.TopRightThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.BottomRightThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.TopLeftThumbName, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = RescaleAdorner.BottomLeftThumbName, Type = typeof (FrameworkElement))]
    public class RescaleAdorner : Adorner
	{
        #region Constructors

        /// <summary>
        /// Overrides the default style key so the adorner's template, and with it the named handle
        /// parts, comes from a style keyed on this type.
        /// </summary>
        static RescaleAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (RescaleAdorner),
                new FrameworkPropertyMetadata(typeof (RescaleAdorner)));
        }

        #endregion

        #region Constants

        /// <summary>
        /// The template must use these names for its handles, because HandleMouseLeftButtonDown
        /// chooses the drag direction by comparing the pressed element's Name against them.
        /// </summary>
        public const String BottomLeftThumbName = "BottomLeftThumb";
        public const String BottomRightThumbName = "BottomRightThumb";
        public const String BottomThumbName = "BottomThumb";
        public const String LeftThumbName = "LeftThumb";
        public const String RightThumbName = "RightThumb";
        public const String TopLeftThumbName = "TopLeftThumb";
        public const String TopRightThumbName = "TopRightThumb";
        public const String TopThumbName = "TopThumb";

        #endregion

        #region Enumerations

        /// <summary>
        /// Tells which edge or corner is being dragged; there is no centre member because no handle
        /// maps to one.
        /// </summary>
        private enum ContentAlignment
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight
		}
        
        #endregion

        #region Variables

        /// <summary>
        /// Set on each press from the handle's name; a press on an element whose name matches none
        /// keeps the previous value, which starts as TopLeft.
        /// </summary>
        private ContentAlignment _initialDirection;
        /// <summary>
        /// Pointer position at drag start, read in the parent's coordinates and mapped through the
        /// inverse of the initial transform.
        /// </summary>
        private Point _initialPoint;
        /// <summary>
        /// Used only on the path where flipping is disallowed.
        /// </summary>
        private Vector _initialScale;
        /// <summary>
        /// Layout size at drag start, used as the divisor that turns pixel deltas into scale
        /// factors; a zero width or height gives infinite or NaN factors.
        /// </summary>
        private Size _renderSize;
        private Transform _initialTransform;
        private Transform _initialTransformInverse;
        /// <summary>
        /// Guards the move and button-up handlers so that they act only during a drag this adorner
        /// started.
        /// </summary>
        private Boolean _isCaptured;
        private FrameworkElement _bottomLeftThumb;
        private FrameworkElement _bottomRightThumb;
        private FrameworkElement _bottomThumb;
        private FrameworkElement _leftThumb;
        private FrameworkElement _rightThumb;
        private FrameworkElement _topLeftThumb;
        private FrameworkElement _topRightThumb;
        private FrameworkElement _topThumb;
        /// <summary>
        /// The RenderTransform recorded by Init or last assigned by UpdateScale; UpdateScale
        /// compares it by reference to detect a transform set from outside.
        /// </summary>
        private Transform _transform;

        #endregion

        #region Properties

        /// <summary>
        /// Alt forces scaling about the centre, in addition to IsCentered.
        /// </summary>
        private static Boolean IsAltDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Alt) != 0; }
        }

        /// <summary>
        /// Shift forces the aspect ratio, in addition to KeepAspectRatio.
        /// </summary>
        private static Boolean IsShiftDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) != 0; }
        }

        /// <summary>
        /// May be null; every use is null-checked, and null turns off every option while leaving
        /// flipping allowed.
        /// </summary>
        internal RescaleBehavior RescaleBehavior { get; set; }

        /// <summary>
        /// The frame in which pointer positions are read; null when there is no adorned element or
        /// its visual parent is not a UIElement.
        /// </summary>
        private UIElement ParentElement
        {
            get
            {
                FrameworkElement adornedElement = AdornedElement;
                if (adornedElement != null)
                {
                    return VisualTreeHelper.GetParent(adornedElement) as UIElement;
                }
                return null;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the pointer displacement with its signs flipped for left and top handles, so
        /// that a positive value always means growing away from the fixed side. Example: dragging
        /// the left handle from x=100 to x=80 gives -20, which is flipped to +20.
        /// </summary>
        private static Vector CalculateDeltaVector(Point mousePosition, Point initialPoint,
            ContentAlignment direction)
        {
            Vector delta = mousePosition - initialPoint;

            switch (direction)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.TopLeft:
                case ContentAlignment.BottomLeft:
                    delta.X = -delta.X;
                    break;
            }

            switch (direction)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopRight:
                    delta.Y = -delta.Y;
                    break;
            }

            return delta;
        }

        /// <summary>
        /// Turns the displacement into a factor: 1 + delta / size. Example: width 200 and delta.X
        /// 50 give 1.25, while delta.X -300 gives -0.5, meaning the pointer crossed the opposite
        /// side.
        /// </summary>
        private Vector CalculateScaleDeltaVector(Vector deltaVector)
        {
            var result = deltaVector;

            result.X /= _renderSize.Width;
            result.X += 1;
            result.Y /= _renderSize.Height;
            result.Y += 1;

            return result;
        }

        /// <summary>
        /// Ends the drag both after a button release, since ReleaseMouseCapture raises this event,
        /// and when capture is taken away. It removes the three handlers added on press so that
        /// each drag subscribes exactly once.
        /// </summary>
        private void HandleLostMouseCapture(Object sender, MouseEventArgs e)
        {
            var element = (FrameworkElement) sender;

            element.LostMouseCapture -= HandleLostMouseCapture;
            element.MouseMove -= HandleMouseMove;
            element.MouseLeftButtonUp -= HandleMouseLeftButtonUp;

            _isCaptured = false;

            if (RescaleBehavior == null) return;
            RescaleBehavior.RaiseRescaleCompleted(new RescaleEventArgs());
        }

        /// <summary>
        /// Starts a drag from any handle; presses that are already handled are ignored.
        /// </summary>
        private void HandleMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            if (e.Handled) return;

            var element = (FrameworkElement) sender;

            // If capture fails, nothing is wired and no drag starts; after capture, moves keep
            // arriving even when the pointer leaves the handle.
            if (!element.CaptureMouse()) return;

            element.LostMouseCapture += HandleLostMouseCapture;
            element.MouseMove += HandleMouseMove;
            element.MouseLeftButtonUp += HandleMouseLeftButtonUp;
            Keyboard.Focus(element);

            e.Handled = true;

            _isCaptured = true;

            // Records the state at this press, so every later factor is relative to the transform
            // as it was when the drag began.
            Init();

            switch (element.Name)
            {
                case BottomThumbName:
                    _initialDirection = ContentAlignment.BottomCenter;
                    break;
                case TopThumbName:
                    _initialDirection = ContentAlignment.TopCenter;
                    break;
                case LeftThumbName:
                    _initialDirection = ContentAlignment.MiddleLeft;
                    break;
                case RightThumbName:
                    _initialDirection = ContentAlignment.MiddleRight;
                    break;
                case TopLeftThumbName:
                    _initialDirection = ContentAlignment.TopLeft;
                    break;
                case TopRightThumbName:
                    _initialDirection = ContentAlignment.TopRight;
                    break;
                case BottomLeftThumbName:
                    _initialDirection = ContentAlignment.BottomLeft;
                    break;
                case BottomRightThumbName:
                    _initialDirection = ContentAlignment.BottomRight;
                    break;
            }

            if (RescaleBehavior == null) return;
            RescaleBehavior.RaiseRescaleStarted(new RescaleEventArgs());
        }

        /// <summary>
        /// Only releases capture; the cleanup and the completion event happen in
        /// HandleLostMouseCapture.
        /// </summary>
        private void HandleMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (!_isCaptured) return;

            var element = (FrameworkElement) sender;
            element.ReleaseMouseCapture();
        }

        private void HandleMouseMove(Object sender, MouseEventArgs e)
        {
            if (!_isCaptured) return;

            e.Handled = true;
            UpdateScale();
        }

        /// <summary>
        /// Records the starting state of a drag; a null RenderTransform counts as identity.
        /// _transform keeps the raw value, which can be null, for the reference check in
        /// UpdateScale.
        /// </summary>
        private void Init()
        {
            UIElement parent = ParentElement;
            FrameworkElement adorned = AdornedElement;

            _transform = adorned.RenderTransform;

            _initialTransform = _transform ?? Transform.Identity;
            _initialTransformInverse = (Transform) _initialTransform.Inverse;

            // Mapping through the inverse puts the start point in the element's untransformed
            // units, so that deltas are comparable with RenderSize.
            _initialPoint = _initialTransformInverse.Transform(Mouse.PrimaryDevice.GetPosition(parent));
            _initialScale = new CanonicalDecomposition(_initialTransform.Value).Scale;

            _renderSize = adorned.RenderSize;
        }

        /// <summary>
        /// Handlers are removed from the previous parts before new parts are fetched, so a
        /// re-applied template leaves no stale or doubled subscriptions; missing parts are null and
        /// are skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            WireMouseLeftButtonDown(_topThumb, false);
            WireMouseLeftButtonDown(_bottomThumb, false);
            WireMouseLeftButtonDown(_leftThumb, false);
            WireMouseLeftButtonDown(_rightThumb, false);
            WireMouseLeftButtonDown(_topLeftThumb, false);
            WireMouseLeftButtonDown(_topRightThumb, false);
            WireMouseLeftButtonDown(_bottomLeftThumb, false);
            WireMouseLeftButtonDown(_bottomRightThumb, false);

            _topThumb = GetTemplateChild(TopThumbName) as FrameworkElement;
            _bottomThumb = GetTemplateChild(BottomThumbName) as FrameworkElement;
            _leftThumb = GetTemplateChild(LeftThumbName) as FrameworkElement;
            _rightThumb = GetTemplateChild(RightThumbName) as FrameworkElement;
            _topLeftThumb = GetTemplateChild(TopLeftThumbName) as FrameworkElement;
            _topRightThumb = GetTemplateChild(TopRightThumbName) as FrameworkElement;
            _bottomLeftThumb = GetTemplateChild(BottomLeftThumbName) as FrameworkElement;
            _bottomRightThumb = GetTemplateChild(BottomRightThumbName) as FrameworkElement;

            WireMouseLeftButtonDown(_topThumb, true);
            WireMouseLeftButtonDown(_bottomThumb, true);
            WireMouseLeftButtonDown(_leftThumb, true);
            WireMouseLeftButtonDown(_rightThumb, true);
            WireMouseLeftButtonDown(_topLeftThumb, true);
            WireMouseLeftButtonDown(_topRightThumb, true);
            WireMouseLeftButtonDown(_bottomLeftThumb, true);
            WireMouseLeftButtonDown(_bottomRightThumb, true);
        }

        /// <summary>
        /// Recomputes the whole transform from the state recorded at drag start and the current
        /// pointer, then assigns a frozen result to the adorned element.
        /// </summary>
        private void UpdateScale()
        {
            FrameworkElement adorned = AdornedElement;
            if (adorned == null) return;

            // If something else replaced the RenderTransform, Init runs again; this also moves the
            // start point to the current pointer, so the drag continues from the new transform.
            if (!ReferenceEquals(adorned.RenderTransform, _transform)) Init();

            Point currentPoint =
                _initialTransformInverse.Transform(Mouse.GetPosition(ParentElement));

            Vector deltaVector = CalculateDeltaVector(currentPoint, _initialPoint, _initialDirection);
            Vector scaleDeltaVector = CalculateScaleDeltaVector(deltaVector);

            // The aspect flag applies to every handle, while the corner flag applies only to the
            // four corners.
            Boolean adornerKeepAspectRatio = RescaleBehavior != null && RescaleBehavior.KeepAspectRatio || IsShiftDown;
            Boolean adornerKeepAspectRatioCornerThumbs = RescaleBehavior != null &&
                                                              RescaleBehavior.IsKeepAspectRatioOnCornerThumbs;

            // Turns the relative origin into pixels. Example: origin (0.5, 0.5) on a 200x100
            // element gives (100, 50).
            Point originRelative = adorned.RenderTransformOrigin;
            Point originAbsolute = originRelative;
            originAbsolute.X *= _renderSize.Width;
            originAbsolute.Y *= _renderSize.Height;

            // Right and bottom handles negate their origin component and the result becomes the
            // centre of the scale. Example: with origin (0.5, 0.5) and width 200, the right handle
            // scales about x = -100, which is the left edge measured from the origin, so that edge
            // stays put. An edge handle pins its other axis at 1 unless the aspect is kept, in
            // which case it copies the dragged axis. Corner handles copy X into Y when the aspect
            // is kept.
            switch (_initialDirection)
            {
                case ContentAlignment.TopCenter:
                    scaleDeltaVector.X = adornerKeepAspectRatio ? scaleDeltaVector.Y : 1;
                    break;
                case ContentAlignment.BottomCenter:
                    originAbsolute.Y *= -1;
                    scaleDeltaVector.X = adornerKeepAspectRatio ? scaleDeltaVector.Y : 1;
                    break;
                case ContentAlignment.MiddleLeft:
                    scaleDeltaVector.Y = adornerKeepAspectRatio ? scaleDeltaVector.X : 1;
                    break;
                case ContentAlignment.MiddleRight:
                    originAbsolute.X *= -1;
                    scaleDeltaVector.Y = adornerKeepAspectRatio ? scaleDeltaVector.X : 1;
                    break;
                case ContentAlignment.BottomRight:
                    originAbsolute.X *= -1;
                    originAbsolute.Y *= -1;
                    scaleDeltaVector.Y = adornerKeepAspectRatio || adornerKeepAspectRatioCornerThumbs
                        ? scaleDeltaVector.X
                        : scaleDeltaVector.Y;
                    break;
                case ContentAlignment.TopRight:
                    originAbsolute.X *= -1;
                    scaleDeltaVector.Y = adornerKeepAspectRatio || adornerKeepAspectRatioCornerThumbs
                        ? scaleDeltaVector.X
                        : scaleDeltaVector.Y;
                    break;
                case ContentAlignment.BottomLeft:
                    originAbsolute.Y *= -1;
                    scaleDeltaVector.Y = adornerKeepAspectRatio || adornerKeepAspectRatioCornerThumbs
                        ? scaleDeltaVector.X
                        : scaleDeltaVector.Y;
                    break;
                case ContentAlignment.TopLeft:
                    scaleDeltaVector.Y = adornerKeepAspectRatio || adornerKeepAspectRatioCornerThumbs
                        ? scaleDeltaVector.X
                        : scaleDeltaVector.Y;
                    break;
            }

            // Scaling about the transform origin moves both sides, so the change is doubled to
            // keep the dragged side under the pointer. Example: 1.25 becomes 1.5.
            Boolean adornerKeepCenter = RescaleBehavior != null && RescaleBehavior.IsCentered || IsAltDown;

            if (adornerKeepCenter)
            {
                originAbsolute.X = 0;
                originAbsolute.Y = 0;
                scaleDeltaVector.X = (scaleDeltaVector.X - 1) * 2 + 1;
                scaleDeltaVector.Y = (scaleDeltaVector.Y - 1) * 2 + 1;
            }

            // When there is no change, nothing is raised and the transform is left untouched.
            if (scaleDeltaVector.X == 1 && scaleDeltaVector.Y == 1) return;

            if (RescaleBehavior != null) RescaleBehavior.RaiseRescaling(new RescaleEventArgs());

            //到这里为止，已经计算出新的尺寸比例
            var scaleMatrix = Matrix.Identity;
            Vector translation;
            Vector currentScale;

            // A negative factor means the pointer passed the opposite side; when AllowFlip is true
            // or there is no behavior, it is kept and mirrors the element.
            if (scaleDeltaVector.X < 0 || scaleDeltaVector.Y < 0)
            {
                if (RescaleBehavior != null && !RescaleBehavior.AllowFlip)
                {
                    // _initialScale cancels out here, so each negative factor becomes its absolute
                    // value. Example: width 200 and X factor -0.5 give X factor 0.5 and a
                    // translation of -100, or +100 for left handles, or 0 when centred.
                    translation = new Vector(0, 0);
                    currentScale = _initialScale;
                    currentScale.X += scaleDeltaVector.X;
                    currentScale.Y += scaleDeltaVector.Y;

                    if (scaleDeltaVector.X < 0)
                    {
                        scaleDeltaVector.X = _initialScale.X - currentScale.X;
                        translation.X = -scaleDeltaVector.X*_renderSize.Width;

                        if (adornerKeepCenter)
                        {
                            translation.X = 0;
                        }
                        else if (_initialDirection == ContentAlignment.BottomLeft ||
                                 _initialDirection == ContentAlignment.MiddleLeft ||
                                 _initialDirection == ContentAlignment.TopLeft)
                        {
                            translation.X *= -1;
                        }
                    }
                    if (scaleDeltaVector.Y < 0)
                    {
                        scaleDeltaVector.Y = _initialScale.Y - currentScale.Y;
                        translation.Y = -scaleDeltaVector.Y*_renderSize.Height;

                        if (adornerKeepCenter)
                        {
                            translation.Y = 0;
                        }
                        else if (_initialDirection == ContentAlignment.TopLeft ||
                                 _initialDirection == ContentAlignment.TopCenter ||
                                 _initialDirection == ContentAlignment.TopRight)
                        {
                            translation.Y *= -1;
                        }
                    }

                    scaleMatrix.Translate(translation.X, translation.Y);
                }
            }

            // ScaleAtPrepend applies the scale before the translation already in scaleMatrix;
            // prepending the result to the initial matrix applies both in local space, ahead of
            // the existing transform.
            scaleMatrix.ScaleAtPrepend(scaleDeltaVector.X, scaleDeltaVector.Y, originAbsolute.X, originAbsolute.Y);

            Matrix newMatrix = _initialTransform.Value;
            newMatrix.Prepend(scaleMatrix);
            // Stored before assignment so that the next move's reference check recognises it as
            // this adorner's own transform.
            _transform = new MatrixTransform(newMatrix);
            _transform.Freeze();

            adorned.RenderTransform = _transform;
        }

        /// <summary>
        /// Accepts null so that template parts which are absent are simply skipped.
        /// </summary>
        private void WireMouseLeftButtonDown(FrameworkElement element, Boolean wire)
        {
            if (element == null) return;

            if (wire)
            {
                element.MouseLeftButtonDown += HandleMouseLeftButtonDown;
            }
            else
            {
                element.MouseLeftButtonDown -= HandleMouseLeftButtonDown;
            }
        }

        #endregion
	}
}
