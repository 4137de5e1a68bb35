/*
 * Gives every behavior a bindable IsEnabled switch, on by default, and routes each change to the
 * virtual OnIsEnabledChanged so subclasses can react.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace NGPR.Behaviors
{
    public abstract class BehaviorBase<T> : Behavior<T> where T : DependencyObject
    {
        /// <summary>
        /// Each closed BehaviorBase&lt;T&gt; has its own static field, so the property is
        /// registered once per T. WPF calls the handler only when the value really changes, so
        /// setting true when it is already true does nothing.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
                                            DependencyProperty.Register(
                                                "IsEnabled",
                                                typeof(bool),
                                                typeof(BehaviorBase<T>),
                                                new UIPropertyMetadata(true, HandleIsEnabledChanged));

        private static void HandleIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (BehaviorBase<T>)o;
            behavior.OnIsEnabledChanged((bool)e.NewValue);
        }

        protected virtual void OnIsEnabledChanged(bool isEnabled) { }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
    }
}
