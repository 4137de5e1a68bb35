/*
 * Stands in for the adorned element inside an adorner's template and sizes itself to that
 * element's rendered size times the absolute adorner scale. It finds its adorner lazily through
 * TemplatedParent, and that lookup also registers it as the adorner's Placeholder. The adorner
 * then hands it the scale left out of its own transform and asks it to remeasure.
 */
using System;
using System.Windows;
using Avanquest.Tools;

namespace NGPR.Behaviors
{
    public class AdornedElementPlaceholder : FrameworkElement
    {
        #region AdornerScale (internal)

        private Vector _adornerScale;

        internal Vector AdornerScale
        {
            get { return _adornerScale; }
            set
            {
                // Measure is invalidated only on a real change, so an unchanged scale causes no
                // extra layout pass.
                if (_adornerScale != value)
                {
                    _adornerScale = value;
                    InvalidateMeasure();
                }
            }
        }

        #endregion

        Adorner _adorner;

        /// <summary>
        /// Resolves only when the placeholder sits in an Adorner's template. A null result is not
        /// kept, so the lookup is retried on each access, and its first success links the adorner
        /// back to this placeholder.
        /// </summary>
        private Adorner Adorner
        {
            get
            {
                if (_adorner == null)
                {
                    _adorner = TemplatedParent as Adorner;

                    if (_adorner != null)
                        _adorner.Placeholder = this;
                }
                return _adorner;
            }
        }

        #region AdornerElement

        public UIElement AdornedElement
        {
            get
            {
                Adorner adorner = Adorner;

                if (adorner != null)
                    return adorner.AdornedElement;

                return null;
            }
        }

        #endregion

        #region Constructor

        public AdornedElementPlaceholder()
        {
            // Starts at (1,1), so before any transform the placeholder measures at the element's
            // unscaled size.
            AdornerScale = new Vector(1, 1);
        }

        #endregion

        #region Virtual Methods

        protected override Size MeasureOverride(Size constraint)
        {
            UIElement adornedElement = AdornedElement;

            if (adornedElement == null)
                return new Size();

            Size size = adornedElement.RenderSize;

			// The sign of the scale marks only a flip, which the adorner's transform handles, so
			// the absolute value is used. For example, RenderSize 200x100 with scale (-2,0.5)
			// measures 400x50.
			double width = Math.Abs(AdornerScale.X) * size.Width;
            double height = Math.Abs(AdornerScale.Y) * size.Height;

            // A zero, negative, NaN or infinite size falls back to 1, so layout never receives an
            // invalid size.
            if (width <= 0 || double.IsNaN(width) || double.IsInfinity(width))
                width = 1;
            
            if (height <= 0 || double.IsNaN(height) || double.IsInfinity(height))
                height = 1;
            
            return new Size(width, height);
        }

        #endregion
    }
}
