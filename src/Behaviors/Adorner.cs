/*
 * Provides a templated control tied to another element, plus an attached Adorners collection on
 * that element that holds such controls. Joining or leaving a collection for a different element
 * fires OnAttached or OnDetaching. ApplyTransform splits the element's matrix into rotation, flip
 * and scale. The control's RenderTransform keeps only rotation and flip, and the read-only Angle,
 * InvertedAngle and flip flags expose them to templates. The leftover scale goes to the
 * AdornedElementPlaceholder, which resizes rather than being stretched.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NGPR.Behaviors
{
    public class Adorner : Control
    {
        #region Adorners (Attached)

        /// <summary>
        /// Creates and stores an empty collection on first read, so callers always get one. Storing
        /// it fires OnAdornersChanged, which links it to the element.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static AdornerCollection GetAdorners(FrameworkElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            AdornerCollection adorners = (AdornerCollection)element.GetValue(AdornersProperty);
            if (adorners == null)
            {
                adorners = new AdornerCollection();
                element.SetValue(AdornersProperty, adorners);
            }

            return adorners;
        }

        public static void SetAdorners(FrameworkElement element, AdornerCollection value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(AdornersProperty, value);
        }

        private static void OnAdornersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = o as FrameworkElement;

            // Attach() will be called when the adorner's AssociatedCollection is set...
            if (element == null)
                return;

            AdornerCollection oldCollection = (AdornerCollection)e.OldValue;
            AdornerCollection newCollection = (AdornerCollection)e.NewValue;

            // Clears the element link on the replaced collection and sets it on the new one.
            if (oldCollection != null)
                oldCollection.AdornedElement = null;
            if (newCollection != null)
                newCollection.AdornedElement = element;
        }

        #endregion

        #region AdornedElement

        public FrameworkElement AdornedElement
        {
            get
            {
                if (_associatedCollection != null)
                    return _associatedCollection.AdornedElement;
                return null;
            }
        }

        #endregion

        #region Attach/Detach [Internal]

        internal void Attach()
        {
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
        }

        #endregion

        #region AssociatedCollection (Internal)

        private AdornerCollection _associatedCollection;

        internal AdornerCollection AssociatedCollection
        {
            get { return _associatedCollection; }
            // Detach runs before the field changes, so OnDetaching still sees the old
            // AdornedElement, and Attach runs after, so OnAttached sees the new one. Moving
            // between two collections on the same element fires neither call, and moving to a
            // collection with no element skips Attach.
            set
            {
                if (_associatedCollection == value)
                    return;

                FrameworkElement oldAdorned = AdornedElement;
                FrameworkElement newAdorned = value == null ? null : value.AdornedElement;

                bool elementsAreSame = oldAdorned == newAdorned;
                if (!elementsAreSame && oldAdorned != null)
                    Detach();

                _associatedCollection = value;

                if (!elementsAreSame && newAdorned != null)
                    Attach();
            }
        }

        #endregion

        #region ApplyTransform [Internal]

        /// <summary>
        /// If the decomposition yields scale (-2,3) and rotation 30, then Angle becomes 30 and
        /// IsFlippedHorizontally becomes true. The render matrix gets the unit scale (-1,1), and
        /// the placeholder gets AdornerScale (-2,3), so it measures twice the element's width and
        /// three times its height.
        /// </summary>
        internal virtual void ApplyTransform(Matrix matrix)
        {
            CanonicalDecomposition decomp = new CanonicalDecomposition(matrix);
            Transform adornedTransform = Placeholder == null ? null : (Transform)TransformToDescendant(Placeholder);

            Vector scale = decomp.Scale;

            double rotation = decomp.RotationAngle;

            Vector unitScale = scale;

            bool flipX = unitScale.X < 0;
            bool flipY = unitScale.Y < 0;

            unitScale.X = flipX ? -1 : 1;
            unitScale.Y = flipY ? -1 : 1;

            Angle = rotation;
            IsFlippedHorizontally = flipX;
            IsFlippedVertically = flipY;

            decomp.Scale = unitScale;
            Matrix total = decomp.Value;

            // Optimization: don't recreate transform object        
            var transformObject = adornedTransform as MatrixTransform;
            if (transformObject != null && !transformObject.IsFrozen)
            {
                total.Prepend(transformObject.Matrix);
                transformObject.Matrix = total;
                RenderTransform = transformObject;
            }
            else
            {
                // The placeholder's transform, or identity when there is no placeholder, is
                // prepended so it applies before the rotation and flip, and a new MatrixTransform
                // replaces RenderTransform.
                total.Prepend(adornedTransform == null ? Matrix.Identity : adornedTransform.Value);
                RenderTransform = new MatrixTransform(total);
            }

            if (Placeholder != null)
            {
                Placeholder.AdornerScale = scale;
            }
        }      

        #endregion

        #region Virtual Methods

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Remeasures the placeholder whenever the adorner measures, so the placeholder picks up
        /// the adorned element's current RenderSize.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (Placeholder != null)
            {
                Placeholder.InvalidateMeasure();
            }

            return base.MeasureOverride(constraint);
        }

        #endregion

        public static readonly DependencyProperty AdornersProperty;
        
        private static readonly DependencyPropertyKey AnglePropertyKey;
        public static readonly DependencyProperty AngleProperty;

        private static readonly DependencyPropertyKey InvertedAnglePropertyKey;
        public static readonly DependencyProperty InvertedAngleProperty;

        private static readonly DependencyPropertyKey IsFlippedHorizontallyPropertyKey;
        public static readonly DependencyProperty IsFlippedHorizontallyProperty;

        private static readonly DependencyPropertyKey IsFlippedVerticallyPropertyKey;
        public static readonly DependencyProperty IsFlippedVerticallyProperty;

        /// <summary>
        /// Angle, InvertedAngle and the flip flags are read-only, so only this class can set them.
        /// Overriding the default style key makes the control look up the theme style for the
        /// Adorner type.
        /// </summary>
        static Adorner()
        {
            AdornersProperty = DependencyProperty.RegisterAttached("Adorners", typeof(AdornerCollection), typeof(Adorner),
                new PropertyMetadata(null, OnAdornersChanged));

            AnglePropertyKey = DependencyProperty.RegisterReadOnly("Angle", typeof(double), typeof(Adorner),
                new UIPropertyMetadata(0.0, HandleAngleChanged));
            AngleProperty = AnglePropertyKey.DependencyProperty;

            InvertedAnglePropertyKey = DependencyProperty.RegisterReadOnly("InvertedAngle", typeof(double), typeof(Adorner),
                new UIPropertyMetadata());
            InvertedAngleProperty = InvertedAnglePropertyKey.DependencyProperty;

            IsFlippedHorizontallyPropertyKey = DependencyProperty.RegisterReadOnly("IsFlippedHorizontally", typeof(bool), typeof(Adorner),
                new UIPropertyMetadata());
            IsFlippedHorizontallyProperty = IsFlippedHorizontallyPropertyKey.DependencyProperty;

            IsFlippedVerticallyPropertyKey = DependencyProperty.RegisterReadOnly("IsFlippedVertically", typeof(bool), typeof(Adorner),
                new UIPropertyMetadata());
            IsFlippedVerticallyProperty = IsFlippedVerticallyPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Adorner), new FrameworkPropertyMetadata(typeof(Adorner)));
        }

        /// <summary>
        /// Keeps InvertedAngle equal to minus Angle, so an Angle of 30 gives -30, for bindings that
        /// need the opposite rotation.
        /// </summary>
        private static void HandleAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Adorner adorner = (Adorner)d;
            adorner.InvertedAngle = -(double)e.NewValue;
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }

            private set { SetValue(AnglePropertyKey, value); }
        }

        public double InvertedAngle
        {
            get { return (double)GetValue(InvertedAngleProperty); }
            private set { SetValue(InvertedAnglePropertyKey, value); }
        }

        internal bool IsDirty { get; set; }

        public bool IsFlippedHorizontally
        {
            get { return (bool)GetValue(IsFlippedHorizontallyProperty); }
            private set { SetValue(IsFlippedHorizontallyPropertyKey, value); }
        }

        public bool IsFlippedVertically
        {
            get { return (bool)GetValue(IsFlippedVerticallyProperty); }
            private set { SetValue(IsFlippedVerticallyPropertyKey, value); }
        }

        /// <summary>
        /// Set by AdornedElementPlaceholder when it first resolves this adorner and null until
        /// then. While it is null, ApplyTransform prepends the identity and passes no scale on.
        /// </summary>
        internal AdornedElementPlaceholder Placeholder { get; set; }
    }
}
