/*
 * Shows an adorner on the attached element while the behavior is attached and enabled, and removes
 * it otherwise. Subclasses create the adorner in OnRequestAdorner and may clean up in
 * OnReleaseAdorner. The base class adds the adorner to the element's Adorners collection, applies
 * AdornerStyle to it and reapplies that style whenever it changes.
 */
using System.Windows;

namespace NGPR.Behaviors
{
    [StyleTypedProperty(Property = "AdornerStyle", StyleTargetType = typeof(Adorner))]
    public abstract class AdornedBehavior<T, TAdorner> : BehaviorBase<T> where T : FrameworkElement where TAdorner : Adorner
    {
        public static readonly DependencyProperty AdornerStyleProperty =
            DependencyProperty.Register("AdornerStyle", typeof(Style), typeof(AdornedBehavior<T, TAdorner>),
            new UIPropertyMetadata(null, HandleAdornerStyleChanged));

        private static void HandleAdornerStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((AdornedBehavior<T, TAdorner>) o).OnAdornerStyleChanged((Style) e.OldValue, (Style) e.NewValue);
        }

        protected abstract TAdorner OnRequestAdorner();
        

        /// <summary>
        /// Calls OnReleaseAdorner while Adorner is still set, so the subclass can still reach it,
        /// then removes it from its collection and clears the field. A second call returns at once.
        /// </summary>
        public virtual void HideAdorner()
        {
            if (Adorner == null)
                return;

            OnReleaseAdorner();

            Adorner.AssociatedCollection.Remove(Adorner);
            Adorner = null;
        }

        protected virtual void OnAdornerStyleChanged(Style oldStyle, Style newStyle)
        {
            if (Adorner != null)
                Adorner.Style = newStyle;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            ShowAdorner();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            HideAdorner();
        }

        protected override void OnIsEnabledChanged(bool isEnabled)
        {
            base.OnIsEnabledChanged(isEnabled);

            if (isEnabled)
                ShowAdorner();
            else
                HideAdorner();
        }

        protected virtual void OnReleaseAdorner()
        {
        }

        /// <summary>
        /// Does nothing unless the behavior is enabled, attached and not already showing, so
        /// repeated calls from OnAttached and OnIsEnabledChanged create at most one adorner.
        /// </summary>
        public virtual void ShowAdorner()
        {
            if (!IsEnabled || AssociatedObject == null || Adorner != null)
                return;

            Adorner = OnRequestAdorner();

            // Qualified with the namespace because inside this class the name Adorner refers to
            // the property, not the type.
            AdornerCollection collection = Behaviors.Adorner.GetAdorners(AssociatedObject);
            collection.Add(Adorner);
        }

        private TAdorner _adorner = null;
        protected TAdorner Adorner
        {
            get { return _adorner; }
            // AdornerStyle is applied only when it is set, so a Style already given by
            // OnRequestAdorner is kept when AdornerStyle is null.
            set 
            {
                _adorner = value;
                if (value != null && AdornerStyle != null)
                    value.Style = AdornerStyle;
            }
        }

        public Style AdornerStyle
        {
            get { return (Style)GetValue(AdornerStyleProperty); }
            set { SetValue(AdornerStyleProperty, value); }
        }
    }
}
