/*
 * Shows a bitmap with a rectangle marking which part of a larger view is visible, and lets the
 * user drag that rectangle to pan. Callers push the full size, view size and offset in through
 * UpdateRectangleView, which scales them by the image's rendered size over the full size. A
 * left-button drag captures the mouse, centres the rectangle on the pointer, clamps it inside the
 * image, converts its offset back to full-size units and raises PanViewPositionChanged. The
 * template must supply PART_RectangleView and PART_ImageView, and Scale changes keep InvScale at
 * its reciprocal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NGPR.Controls
{
    public class ZoomHintView : Control
    {
        public static readonly DependencyProperty BitmapSourceProperty;
        public static readonly DependencyProperty ScaleProperty;
        public static readonly DependencyProperty InvScaleProperty;

        private System.Windows.Shapes.Rectangle _rectangle;
        private System.Windows.Controls.Image _image;

        /// <summary>
        /// True only from a successful CaptureMouse until capture is lost; while set,
        /// UpdateRectangleView ignores outside updates so they don't fight the pointer.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// Last full size passed to UpdateRectangleView, used to convert drag offsets back; it
        /// stays empty until that first call, which keeps dragging disabled.
        /// </summary>
        private Size _filterTileImageSize;

        public event EventHandler<PanViewPositionEventArgs> PanViewPositionChanged;

        static ZoomHintView()
        {
            BitmapSourceProperty =
                DependencyProperty.Register("BitmapSource", typeof (System.Windows.Media.Imaging.BitmapSource),
                                            typeof (ZoomHintView), new UIPropertyMetadata());

            ScaleProperty = DependencyProperty.Register("Scale", typeof (double), typeof (ZoomHintView),
                                                        new FrameworkPropertyMetadata(1.0, OnScalePropertyChanged));

            InvScaleProperty = DependencyProperty.Register("InvScale", typeof (double), typeof (ZoomHintView),
                                                           new FrameworkPropertyMetadata(1.0));


            DefaultStyleKeyProperty.OverrideMetadata(typeof (ZoomHintView),
                                                     new FrameworkPropertyMetadata(typeof (ZoomHintView)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rectangle = GetTemplateChild("PART_RectangleView") as System.Windows.Shapes.Rectangle;
            _image = GetTemplateChild("PART_ImageView") as System.Windows.Controls.Image;
        }


        /// <summary>
        /// Sizes and position are in full-size units; with a 200-wide image and a full width of
        /// 1000, fx is 0.2, so a view width of 500 gives a 100-wide rectangle and an X of 300 gives
        /// a left offset of 60.
        /// </summary>
        public void UpdateRectangleView(Size fullSize, Size viewSize, Point position)
        {
            if (_isDragging)
                return;

            if (_rectangle == null)
                return;

            _filterTileImageSize = fullSize;


            double fx = _image.ActualWidth/fullSize.Width;
            double fy = _image.ActualHeight/fullSize.Height;
            _rectangle.Width = viewSize.Width*fx;
            _rectangle.Height = viewSize.Height*fy;


            double left = position.X*fx;
            double top = position.Y*fy;
            _rectangle.RenderTransform = new TranslateTransform(left, top);
        }


        /// <summary>
        /// Takes a point in image coordinates and puts the rectangle's centre there; with a
        /// 200-wide image and a 100-wide rectangle, a pointer at 180 gives left 130, which is
        /// clamped to 100.
        /// </summary>
        void UpdatePosition(Point originalPosition)
        {
            double left = originalPosition.X - _rectangle.ActualWidth/2;
            double top = originalPosition.Y - _rectangle.ActualHeight/2;


            Rect rect = new Rect(0, 0, _image.ActualWidth, _image.ActualHeight);

            // Make sure rectangle doesnt jump out the area
            if (left < rect.Left)
                left = rect.Left;

            if ((left + _rectangle.ActualWidth) > rect.Right)
                left = rect.Right - rect.Left - _rectangle.ActualWidth;


            if (top < rect.Top)
                top = rect.Top;

            if ((top + _rectangle.ActualHeight) > rect.Bottom)
                top = rect.Bottom - rect.Top - _rectangle.ActualHeight;


            // Update position of rectangle-control
            _rectangle.RenderTransform = new TranslateTransform(left, top);
        }


        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Requiring positive sizes prevents dividing by zero when MoveRectangle converts back
            // to full-size units.
            if (_rectangle == null || _image == null || _filterTileImageSize.Width <= 0 || _image.ActualWidth <= 0)
                return;

            // If capture fails no drag starts and the rectangle stays put.
            _isDragging = CaptureMouse();
            if (_isDragging)
                MoveRectangle(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_isDragging)
                MoveRectangle(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Releasing capture raises LostMouseCapture, which is where the drag flag is cleared.
            ReleaseMouseCapture();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            _isDragging = false;
        }

        void MoveRectangle(MouseEventArgs e)
        {
            UpdatePosition(e.GetPosition(_image));

            // Reads back the clamped offset set just above and undoes the scaling; left 100 on a
            // 200-wide image with full width 1000 reports X 500.
            var transform = (TranslateTransform)_rectangle.RenderTransform;
            var position = new Point(transform.X * _filterTileImageSize.Width / _image.ActualWidth,
                                     transform.Y * _filterTileImageSize.Height / _image.ActualHeight);
            if (PanViewPositionChanged != null)
                PanViewPositionChanged(this, new PanViewPositionEventArgs(position));
        }

        public System.Windows.Media.Imaging.BitmapSource BitmapSource
        {
            get { return (System.Windows.Media.Imaging.BitmapSource) GetValue(BitmapSourceProperty); }
            set { SetValue(BitmapSourceProperty, value); }
        }


        public double Scale
        {
            get { return (double) GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }


        static void OnScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (ZoomHintView) d;
            source.OnScaleChanged((double) e.OldValue, (double) e.NewValue);
        }


        protected virtual void OnScaleChanged(double oldValue, double newValue)
        {
            // A Scale of zero makes InvScale positive infinity, since this is double division.
            InvScale = 1/Scale;
        }

        public double InvScale
        {
            get { return (double) GetValue(InvScaleProperty); }
            set { SetValue(InvScaleProperty, value); }
        }
    }
}
