/*
 * Exposes Value, Minimum and Maximum as dependency properties that the slider and number box in
 * the XAML bind to through LayoutRoot's data context. Only the user's slider moves are copied into
 * Value, and the thumb's drag start and end are reported through IsSliderPressedChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NGPR.Controls
{
    /// <summary>A slider with a number box for a value between Minimum and Maximum.</summary>
    public partial class PropertyValueEditor : UserControl
    {
        /// <summary>
        /// Default 0, and two-way by default, so a binding on Value in a parent's XAML gets the
        /// user's edits back without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(PropertyValueEditor),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(PropertyValueEditor), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Default 10, so an editor with no bounds set covers 0..10.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(PropertyValueEditor), new UIPropertyMetadata(10.0));

        public PropertyValueEditor()
        {
            InitializeComponent();
            // The inner elements bind to this control itself, while the control's own DataContext
            // stays inherited for the bindings its user sets on it.
            LayoutRoot.DataContext = this;
        }

        /// <summary>Raised when the slider's thumb is pressed (true) and released (false).</summary>
        public event RoutedPropertyChangedEventHandler<bool> IsSliderPressedChanged;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        void HandleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the user's moves, which the slider sees with the mouse captured or the focus.
            var slider = (Slider)sender;
            if (slider.IsMouseCaptureWithin || slider.IsKeyboardFocusWithin)
                Value = e.NewValue;
        }

        void HandleDragStarted(object sender, DragStartedEventArgs e)
        {
            // A drag start is reported as a change from false to true, and a drag completion as
            // the reverse.
            RaiseIsSliderPressedChanged(false, true);
        }

        void HandleDragCompleted(object sender, DragCompletedEventArgs e)
        {
            RaiseIsSliderPressedChanged(true, false);
        }

        void RaiseIsSliderPressedChanged(bool oldValue, bool newValue)
        {
            // Does nothing when no handler is attached.
            if (IsSliderPressedChanged != null)
                IsSliderPressedChanged(this, new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue));
        }
    }
}
