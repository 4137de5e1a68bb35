/*
 * The adorners of one element (Adorner.GetAdorners). Each item is associated with the collection
 * while it is in it, which fires its Attach and Detach, and is shown over AdornedElement while the
 * element is loaded: hosted in the element's AdornerLayer by a layer adorner sized to the element.
 * The host cancels the element's RenderTransform and hands it to Adorner.ApplyTransform instead,
 * so the adorner follows rotation and flip while its thumbs are not stretched by the scale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace NGPR.Behaviors
{
    public class AdornerCollection : Collection<Adorner>
    {
        private readonly Dictionary<Adorner, AdornerHost> _hosts = new Dictionary<Adorner, AdornerHost>();
        private FrameworkElement _adornedElement;

        #region AdornedElement

        /// <summary>
        /// Set by Adorner.OnAdornersChanged. On a change the items leave the old element (Detach)
        /// before it is replaced and join the new one (Attach) after.
        /// </summary>
        public FrameworkElement AdornedElement
        {
            get { return _adornedElement; }
            set
            {
                if (_adornedElement == value)
                    return;

                foreach (Adorner adorner in this)
                    Dissociate(adorner);

                if (_adornedElement != null)
                {
                    _adornedElement.Loaded -= HandleLoaded;
                    _adornedElement.Unloaded -= HandleUnloaded;
                }

                _adornedElement = value;

                if (_adornedElement != null)
                {
                    _adornedElement.Loaded += HandleLoaded;
                    _adornedElement.Unloaded += HandleUnloaded;
                }

                foreach (Adorner adorner in this)
                    Associate(adorner);
            }
        }

        #endregion

        #region Collection overrides

        protected override void InsertItem(int index, Adorner item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            base.InsertItem(index, item);
            Associate(item);
        }

        protected override void RemoveItem(int index)
        {
            Dissociate(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, Adorner item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Dissociate(this[index]);
            base.SetItem(index, item);
            Associate(item);
        }

        protected override void ClearItems()
        {
            foreach (Adorner adorner in this)
                Dissociate(adorner);
            base.ClearItems();
        }

        #endregion

        #region Methods

        private void Associate(Adorner adorner)
        {
            adorner.AssociatedCollection = this;
            Show(adorner);
        }

        private void Dissociate(Adorner adorner)
        {
            Hide(adorner);
            adorner.AssociatedCollection = null;
        }

        /// <summary>
        /// The AdornerLayer is found only once the element is loaded; until then Loaded shows
        /// the adorner.
        /// </summary>
        private void Show(Adorner adorner)
        {
            if (_adornedElement == null || !_adornedElement.IsLoaded || _hosts.ContainsKey(adorner))
                return;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_adornedElement);
            if (layer == null)
                return;

            AdornerHost host = new AdornerHost(_adornedElement, adorner);
            layer.Add(host);
            _hosts.Add(adorner, host);
        }

        private void Hide(Adorner adorner)
        {
            AdornerHost host;
            if (!_hosts.TryGetValue(adorner, out host))
                return;

            _hosts.Remove(adorner);
            host.Close();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            foreach (Adorner adorner in this)
                Show(adorner);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            foreach (Adorner adorner in this)
                Hide(adorner);
        }

        #endregion

        #region AdornerHost

        /// <summary>
        /// Holds one Adorner in the AdornerLayer at the element's layout position, without the
        /// element's RenderTransform, which goes to Adorner.ApplyTransform after each layout pass
        /// that changed it.
        /// </summary>
        private sealed class AdornerHost : System.Windows.Documents.Adorner
        {
            private readonly Adorner _adorner;
            private Matrix _appliedMatrix;
            private AdornedElementPlaceholder _appliedPlaceholder;

            public AdornerHost(FrameworkElement adornedElement, Adorner adorner)
                : base(adornedElement)
            {
                _adorner = adorner;
                AddVisualChild(adorner);
                LayoutUpdated += HandleLayoutUpdated;
            }

            public void Close()
            {
                LayoutUpdated -= HandleLayoutUpdated;

                AdornerLayer layer = VisualTreeHelper.GetParent(this) as AdornerLayer;
                if (layer != null)
                    layer.Remove(this);

                RemoveVisualChild(_adorner);
            }

            /// <summary>
            /// The element's RenderTransform about its RenderTransformOrigin, as WPF renders it.
            /// </summary>
            private Matrix ElementMatrix
            {
                get
                {
                    UIElement element = AdornedElement;
                    Point origin = element.RenderTransformOrigin;
                    double x = origin.X * element.RenderSize.Width;
                    double y = origin.Y * element.RenderSize.Height;

                    Matrix matrix = new Matrix(1, 0, 0, 1, -x, -y);
                    matrix.Append((element.RenderTransform ?? Transform.Identity).Value);
                    matrix.Translate(x, y);
                    return matrix;
                }
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                if (index != 0)
                    throw new ArgumentOutOfRangeException("index");
                return _adorner;
            }

            /// <summary>
            /// The adorner is remeasured each time, so its placeholder follows the element's
            /// RenderSize, and rearranged, as its desired size may change while this one's does not.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                _adorner.InvalidateMeasure();
                _adorner.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                InvalidateArrange();
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _adorner.Arrange(new Rect(_adorner.DesiredSize));
                return finalSize;
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                Matrix inverse = ElementMatrix;
                if (!inverse.HasInverse)
                    return base.GetDesiredTransform(transform);

                inverse.Invert();

                GeneralTransformGroup group = new GeneralTransformGroup();
                group.Children.Add(new MatrixTransform(inverse));
                group.Children.Add(base.GetDesiredTransform(transform));
                return group;
            }

            /// <summary>
            /// ApplyTransform replaces the adorner's RenderTransform, which starts another layout
            /// pass, so it runs only when the element's matrix or the adorner's placeholder changed.
            /// </summary>
            private void HandleLayoutUpdated(object sender, EventArgs e)
            {
                Matrix matrix = ElementMatrix;
                if (matrix == _appliedMatrix && _adorner.Placeholder == _appliedPlaceholder)
                    return;

                _appliedMatrix = matrix;
                _appliedPlaceholder = _adorner.Placeholder;
                _adorner.ApplyTransform(matrix);
            }
        }

        #endregion
    }
}
