/*
 * Keeps an image's output size consistent across pixels, centimetres and inches. The original
 * pixel size, a DPI and a scale factor drive a set of two-way dependency properties, and editing
 * any one of them recomputes the rest. Each change callback derives a factor from the original
 * width or height, then writes every other size while _ignoreChanges makes the nested callbacks
 * return at once. Callbacks do nothing until the control is loaded; the Loaded handler then runs a
 * full recompute from ScaleFactor. OnApplyTemplate wires the slider part, binds panel visibility
 * to IsPro and restores the last unit and DPI from user settings, which the unit and DPI callbacks
 * write back.
 */
namespace NGPR.Controls {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Automation.Peers;
    using Helpers;
    using System.Windows.Data;
    using NGPR.Properties;

    /// <summary>
    /// Scaling Control
    /// </summary>
    public sealed class ScalingControl : Control
    {
        #region Fields
        /// <summary>
        /// Re-entrancy guard shared by all size callbacks. It is set while one callback writes the
        /// other sizes, so their own change callbacks return early instead of recomputing from
        /// rounded values and feeding changes back to the property that started the update.
        /// </summary>
        private bool _ignoreChanges;
        /// <summary>
        /// The PART_ScaleSlider template part whose IsSliderPressedChanged event is forwarded to
        /// IsSliderPressed; it is kept so the handler can be detached when the template is applied
        /// again.
        /// </summary>
        private PropertyValueEditor _editor;
        #endregion
        #region Properties

        /// <summary>
        /// Specifies the unit
        /// </summary>
        public static readonly DependencyProperty SelectedUnitProperty;

        /// <summary>
        /// Get or set unit
        /// </summary>
        public int SelectedUnit {
            get { return (int) GetValue(SelectedUnitProperty); }
            set { SetValue(SelectedUnitProperty, value); }
        }

        /// <summary>
        /// Occurs whenever property <see cref="SelectedUnit"/> changes
        /// </summary>
        private static void OnSelectedUnitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Metadata callbacks are static, so this casts the owner and forwards to the instance
            // method; the cast holds because the property is registered with ScalingControl as
            // owner.
            ScalingControl control = (ScalingControl) d;
            control.OnSelectedUnitChanged((int) e.OldValue, (int) e.NewValue);
        } // OnSelectedUnitPropertyChanged

        /// <summary>
        /// Persists the chosen unit at once so OnApplyTemplate can restore it later. WPF calls
        /// change callbacks only when the value really differs, so setting the same unit again
        /// saves nothing here.
        /// </summary>
        private void OnSelectedUnitChanged(int oldValue, int newValue) {
            Settings.Default.LastUnit = newValue;
            Settings.Default.Save();
        } // OnSelectedUnitChanged
        /// <summary>
        /// Specifies IsSliderPressed
        /// </summary>
        public static readonly DependencyProperty IsSliderPressedProperty;

        /// <summary>
        /// Occurs whenever property <see cref="IsSliderPressed"/> changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> IsSliderPressedChanged;

        /// <summary>
        /// Get or set if slider is pressed
        /// </summary>
        public bool IsSliderPressed {
            get { return (bool) GetValue(IsSliderPressedProperty); }
            set { SetValue(IsSliderPressedProperty, value); }
        }

        /// <summary>
        /// Occurs whenever property <see cref="IsSliderPressed"/> changes
        /// </summary>
        private static void OnIsSliderPressedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Same static-to-instance forwarding as the unit callback, carrying the old and new
            // pressed state.
            ScalingControl control = (ScalingControl) d;
            control.OnIsSliderPressedChanged((bool) e.OldValue, (bool) e.NewValue);
        } // OnIsSliderPressedPropertyChanged

        /// <summary>
        /// Called whenever property <see cref="IsSliderPressed"/> changes
        /// </summary>
        private void OnIsSliderPressedChanged(bool oldValue, bool newValue) {
            // Raised as a plain CLR event with both old and new values, so listeners see presses
            // and releases alike; nothing happens when no handler is attached.
            if (IsSliderPressedChanged != null)
                IsSliderPressedChanged(this, new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue));
        } // OnIsSliderPressedChanged
        /// <summary>
        /// Specifies PixelWidth
        /// </summary>
        public static readonly DependencyProperty PixelWidthProperty;

        /// <summary>
        /// Get or set PixelWidth
        /// </summary>
        public int PixelWidth
        {
            get { return (int)GetValue(PixelWidthProperty); }
            set { SetValue(PixelWidthProperty, value); }
        } // PixelWidth

        /// <summary>
        /// Occurs whenever <see cref="PixelWidth"/> changes
        /// </summary>
        private static void HandlePixelWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Pixel width drives every other size. Example: OriginalWidth 1000, OriginalHeight
            // 750, Dpi 240 and a new PixelWidth of 1500 give factor 1.5, PixelHeight 1125, CmWidth
            // 1500 / 240 * 2.54 = 15.875, CmHeight 11.90625, InWidth 6.25 and InHeight 4.6875.
            ScalingControl control = (ScalingControl)o;
            // Skips nested writes made by another callback and any change before Loaded. Before
            // Loaded only the stored value changes; HandleLoaded then derives all sizes from
            // ScaleFactor, OriginalWidth, OriginalHeight and Dpi.
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            // Widened to double so the division below is floating-point; an int division would
            // truncate, turning 1500 / 1000 into 1.
            double newValue = (int)e.NewValue;
            // Set before any write, so the callbacks of every property assigned below, ScaleFactor
            // included, return immediately.
            control._ignoreChanges = true;
            // The new ScaleFactor is this ratio to the original width; its own callback is blocked
            // by the guard, so the full recompute does not run here.
            double factor = newValue / control.OriginalWidth;
            control.ScaleFactor = factor;
            // Ceiling rounds the derived pixel dimension up, so a fractional height such as 562.5
            // becomes 563, not 562.
            control.PixelHeight = (int)Math.Ceiling(factor * control.OriginalHeight);
            // Physical sizes come from the exact factor rather than the rounded pixels: pixels
            // divided by Dpi gives inches, and inches times 2.54 gives centimetres.
            control.CmWidth = factor * control.OriginalWidth / control.Dpi * 2.54;
            control.CmHeight = factor * control.OriginalHeight / control.Dpi * 2.54;
            control.InWidth = factor * control.OriginalWidth / control.Dpi;
            control.InHeight = factor * control.OriginalHeight / control.Dpi;
            // Cleared only after all dependent values are written, so the next user edit is
            // processed normally.
            control._ignoreChanges = false;
        } // HandlePixelWidthChanged
        /// <summary>
        /// Specifies PixelHeight
        /// </summary>
        public static readonly DependencyProperty PixelHeightProperty;

        /// <summary>
        /// Get or set PixelHeight
        /// </summary>
        public int PixelHeight
        {
            get { return (int)GetValue(PixelHeightProperty); }
            set { SetValue(PixelHeightProperty, value); }
        } // PixelHeight

        /// <summary>
        /// Occurs whenever <see cref="PixelHeight"/> changes
        /// </summary>
        private static void HandlePixelHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Mirror of the width handler with the height as reference. Example: OriginalWidth
            // 1000, OriginalHeight 750 and a new PixelHeight of 500 give factor 0.6667 and
            // PixelWidth ceil(666.67) = 667, while PixelHeight keeps the entered 500.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            double newValue = (int)e.NewValue;
            control._ignoreChanges = true;
            double factor = newValue / control.OriginalHeight;
            control.ScaleFactor = factor;
            control.PixelWidth = (int)Math.Ceiling(factor * control.OriginalWidth);
            control.CmWidth = factor * control.OriginalWidth / control.Dpi * 2.54;
            control.CmHeight = factor * control.OriginalHeight / control.Dpi * 2.54;
            control.InWidth = factor * control.OriginalWidth / control.Dpi;
            control.InHeight = factor * control.OriginalHeight / control.Dpi;
            control._ignoreChanges = false;
        } // HandlePixelHeightChanged
        /// <summary>
        /// Specifies Dpi
        /// </summary>
        public static readonly DependencyProperty DpiProperty;

        /// <summary>
        /// Get or set Dpi
        /// </summary>
        public int Dpi
        {
            get { return (int)GetValue(DpiProperty); }
            set { SetValue(DpiProperty, value); }
        } // Dpi

        /// <summary>
        /// Occurs whenever <see cref="Dpi"/> changes
        /// </summary>
        private static void HandleDpiChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Pixel sizes don't depend on DPI, so a DPI change keeps ScaleFactor and both pixel
            // dimensions and only recomputes the limits and the original and current physical
            // sizes. Example: OriginalWidth 1000, Dpi 300 and ScaleFactor 2 give MaxCmWidth
            // 84.667, OriginalCmWidth 8.467 and CmWidth 16.933.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            int newDpi = (int)e.NewValue;
            control._ignoreChanges = true;
            // Limits are ten times the original in every unit. Inside this callback control.Dpi
            // already holds the new value, so it equals newDpi.
            control.MaxPixelWidth = 10 * control.OriginalWidth;
            control.MaxPixelHeight = 10 * control.OriginalHeight;
            control.MaxCmWidth = 10d * control.OriginalWidth / control.Dpi * 2.54;
            control.MaxCmHeight = 10d * control.OriginalHeight / control.Dpi * 2.54;
            control.MaxInWidth = 10d * control.OriginalWidth / control.Dpi;
            control.MaxInHeight = 10d * control.OriginalHeight / control.Dpi;
            // Cast to double before dividing so 1000 / 300 gives 3.333 inches, not 3.
            control.OriginalCmWidth = control.OriginalWidth / (double)control.Dpi * 2.54;
            control.OriginalCmHeight = control.OriginalHeight / (double)control.Dpi * 2.54;
            control.OriginalInWidth = control.OriginalWidth / (double)control.Dpi;
            control.OriginalInHeight = control.OriginalHeight / (double)control.Dpi;
            // Current physical sizes use the kept ScaleFactor, so the same factor at 240 and at
            // 300 DPI yields the same pixels but different centimetres and inches.
            control.CmWidth = control.ScaleFactor * control.OriginalWidth / newDpi * 2.54;
            control.CmHeight = control.ScaleFactor * control.OriginalHeight / newDpi * 2.54;
            control.InWidth = control.ScaleFactor * control.OriginalWidth / newDpi;
            control.InHeight = control.ScaleFactor * control.OriginalHeight / newDpi;
            control._ignoreChanges = false;
            // Saved after the guard is cleared, and only once the control is loaded, because the
            // early return above skips this too; OnApplyTemplate reads it back as the starting
            // DPI.
            Settings.Default.LastDpi = newDpi;
            Settings.Default.Save();
        } // HandleDpiChanged
        /// <summary>
        /// Specifies CmWidth
        /// </summary>
        public static readonly DependencyProperty CmWidthProperty;

        /// <summary>
        /// Get or set CmWidth
        /// </summary>
        public double CmWidth
        {
            get { return (double)GetValue(CmWidthProperty); }
            set { SetValue(CmWidthProperty, value); }
        } // CmWidth

        /// <summary>
        /// Occurs whenever <see cref="CmWidth"/> changes
        /// </summary>
        private static void HandleCmWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Converts the entered centimetres to a pixel width: dividing by 2.54 gives inches,
            // multiplying by Dpi gives pixels. Example: 10 cm at 240 DPI is 944.88 px; with
            // OriginalWidth 1000 and OriginalHeight 750 the factor is 0.94488, PixelWidth
            // ceil(944.88) = 945 and PixelHeight ceil(708.66) = 709.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            double newValue = (double)e.NewValue / 2.54 * control.Dpi;
            control._ignoreChanges = true;
            double factor = newValue / control.OriginalWidth;
            control.ScaleFactor = factor;
            control.PixelWidth = (int)Math.Ceiling(factor * control.OriginalWidth);
            control.PixelHeight = (int)Math.Ceiling(factor * control.OriginalHeight);
            // CmWidth itself isn't rewritten, so the entered value stays as typed while PixelWidth
            // shows the rounded-up pixel count.
            control.CmHeight = factor * control.OriginalHeight / control.Dpi * 2.54;
            control.InWidth = factor * control.OriginalWidth / control.Dpi;
            control.InHeight = factor * control.OriginalHeight / control.Dpi;
            control._ignoreChanges = false;
        } // HandleCmWidthChanged
        /// <summary>
        /// Specifies CmHeight
        /// </summary>
        public static readonly DependencyProperty CmHeightProperty;

        /// <summary>
        /// Get or set CmHeight
        /// </summary>
        public double CmHeight
        {
            get { return (double)GetValue(CmHeightProperty); }
            set { SetValue(CmHeightProperty, value); }
        } // CmHeight

        /// <summary>
        /// Occurs whenever <see cref="CmHeight"/> changes
        /// </summary>
        private static void HandleCmHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Height-based counterpart of HandleCmWidthChanged: the factor is taken against
            // OriginalHeight, both pixel sizes are rewritten, and only CmHeight keeps the entered
            // value.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            double newValue = (double)e.NewValue / 2.54 * control.Dpi;
            control._ignoreChanges = true;
            double factor = newValue / control.OriginalHeight;
            control.ScaleFactor = factor;
            control.PixelWidth = (int)Math.Ceiling(factor * control.OriginalWidth);
            control.PixelHeight = (int)Math.Ceiling(factor * control.OriginalHeight);
            control.CmWidth = factor * control.OriginalWidth / control.Dpi * 2.54;
            control.InWidth = factor * control.OriginalWidth / control.Dpi;
            control.InHeight = factor * control.OriginalHeight / control.Dpi;
            control._ignoreChanges = false;
        } // HandleCmHeightChanged
        /// <summary>
        /// Specifies InWidth
        /// </summary>
        public static readonly DependencyProperty InWidthProperty;

        /// <summary>
        /// Get or set InWidth
        /// </summary>
        public double InWidth
        {
            get { return (double)GetValue(InWidthProperty); }
            set { SetValue(InWidthProperty, value); }
        } // InWidth

        /// <summary>
        /// Occurs whenever <see cref="InWidth"/> changes
        /// </summary>
        private static void HandleInWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Inches need only the multiplication by Dpi. Example: 5 in at 240 DPI is 1200 px;
            // with OriginalWidth 1000 and OriginalHeight 750 the factor is 1.2, giving PixelHeight
            // 900, CmWidth 12.7 and InHeight 3.75.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            double newValue = (double)e.NewValue * control.Dpi;
            control._ignoreChanges = true;
            double factor = newValue / control.OriginalWidth;
            control.ScaleFactor = factor;
            control.PixelWidth = (int)Math.Ceiling(factor * control.OriginalWidth);
            control.PixelHeight = (int)Math.Ceiling(factor * control.OriginalHeight);
            control.CmWidth = factor * control.OriginalWidth / control.Dpi * 2.54;
            control.CmHeight = factor * control.OriginalHeight / control.Dpi * 2.54;
            control.InHeight = factor * control.OriginalHeight / control.Dpi;
            control._ignoreChanges = false;
        } // HandleInWidthChanged
        /// <summary>
        /// Specifies InHeight
        /// </summary>
        public static readonly DependencyProperty InHeightProperty;

        /// <summary>
        /// Get or set InHeight
        /// </summary>
        public double InHeight
        {
            get { return (double)GetValue(InHeightProperty); }
            set { SetValue(InHeightProperty, value); }
        } // InHeight

        /// <summary>
        /// Occurs whenever <see cref="InHeight"/> changes
        /// </summary>
        private static void HandleInHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Height-based counterpart of HandleInWidthChanged; InHeight keeps the entered value
            // while InWidth, both pixel sizes and both centimetre sizes follow from the factor.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            double newValue = (double)e.NewValue * control.Dpi;
            control._ignoreChanges = true;
            double factor = newValue / control.OriginalHeight;
            control.ScaleFactor = factor;
            control.PixelWidth = (int)Math.Ceiling(factor * control.OriginalWidth);
            control.PixelHeight = (int)Math.Ceiling(factor * control.OriginalHeight);
            control.CmWidth = factor * control.OriginalWidth / control.Dpi * 2.54;
            control.CmHeight = factor * control.OriginalHeight / control.Dpi * 2.54;
            control.InWidth = factor * control.OriginalWidth / control.Dpi;
            control._ignoreChanges = false;
        } // HandleInHeightChanged
        /// <summary>
        /// Specifies OriginalSizeText
        /// </summary>
        public static readonly DependencyProperty OriginalSizeTextProperty;

        /// <summary>
        /// Get or set OriginalSizeText
        /// </summary>
        public string OriginalSizeText
        {
            get { return (string)GetValue(OriginalSizeTextProperty); }
            set { SetValue(OriginalSizeTextProperty, value); }
        } // OriginalSizeText
        /// <summary>
        /// Specifies scale factor
        /// </summary>
        public static readonly DependencyProperty ScaleFactorProperty;

        /// <summary>
        /// Get or set scale factor
        /// </summary>
        public double ScaleFactor {
            get { return (double) GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        } // ScaleFactor

        /// <summary>
        /// Specifies OriginalWidth
        /// </summary>
        public static readonly DependencyProperty OriginalWidthProperty;

        /// <summary>
        /// Get or set OriginalWidth
        /// </summary>
        public int OriginalWidth
        {
            get { return (int)GetValue(OriginalWidthProperty); }
            set { SetValue(OriginalWidthProperty, value); }
        } // OriginalWidth
        /// <summary>
        /// Specifies OriginalHeight
        /// </summary>
        public static readonly DependencyProperty OriginalHeightProperty;

        /// <summary>
        /// Get or set OriginalHeight
        /// </summary>
        public int OriginalHeight
        {
            get { return (int)GetValue(OriginalHeightProperty); }
            set { SetValue(OriginalHeightProperty, value); }
        } // OriginalHeight

        /// <summary>
        /// Occurs whenever <see cref="OriginalWidth"/> or <see cref="OriginalHeight"/> or <see cref="ScaleFactor"/> changes
        /// </summary>
        private static void HandleOriginalWidthHeightScaleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Shared callback for OriginalWidth, OriginalHeight and ScaleFactor, and also the full
            // recompute run by HandleLoaded, which passes default event args because only current
            // property values are read. Example: OriginalWidth 1000, OriginalHeight 750, Dpi 240
            // and ScaleFactor 2 give PixelWidth 2000, PixelHeight 1500, CmWidth 21.17 and
            // MaxPixelWidth 10000.
            ScalingControl control = (ScalingControl)o;
            if (control._ignoreChanges || !control.IsLoaded)
                return;
            // Read before the guard is set; the writes below never touch ScaleFactor, so every
            // size is derived from the value that triggered the update.
            double scaleFactor = control.ScaleFactor;
            control._ignoreChanges = true;
            control.MaxPixelWidth = 10 * control.OriginalWidth;
            control.MaxPixelHeight = 10 * control.OriginalHeight;
            control.MaxCmWidth = 10d * control.OriginalWidth / control.Dpi * 2.54;
            control.MaxCmHeight = 10d * control.OriginalHeight / control.Dpi * 2.54;
            control.MaxInWidth = 10d * control.OriginalWidth / control.Dpi;
            control.MaxInHeight = 10d * control.OriginalHeight / control.Dpi;
            control.OriginalCmWidth = control.OriginalWidth / (double)control.Dpi * 2.54;
            control.OriginalCmHeight = control.OriginalHeight / (double)control.Dpi * 2.54;
            control.OriginalInWidth = control.OriginalWidth / (double)control.Dpi;
            control.OriginalInHeight = control.OriginalHeight / (double)control.Dpi;
            // Pixel sizes round up as in the per-unit handlers, e.g. factor 1.5 on 333 px gives
            // ceil(499.5) = 500.
            control.PixelWidth = (int)Math.Ceiling(scaleFactor * control.OriginalWidth);
            control.PixelHeight = (int)Math.Ceiling(scaleFactor * control.OriginalHeight);
            control.CmWidth = scaleFactor * control.OriginalWidth / control.Dpi * 2.54;
            control.CmHeight = scaleFactor * control.OriginalHeight / control.Dpi * 2.54;
            control.InWidth = scaleFactor * control.OriginalWidth / control.Dpi;
            control.InHeight = scaleFactor * control.OriginalHeight / control.Dpi;
            // Cleared before OriginalSizeText is set; that property has no change callback, so the
            // guard plays no part for it.
            control._ignoreChanges = false;
            // The size is formatted as, e.g., "1000 x 750" and then passed as argument {0} to the
            // localized OriginalSize format string.
            string originalSize = String.Format("{0} x {1}", control.OriginalWidth, control.OriginalHeight);
            control.OriginalSizeText = String.Format(Properties.Resources.OriginalSize, originalSize);
        } // HandleOriginalWidthHeightScaleChanged
        /// <summary>
        /// Specifies OriginalCmWidth
        /// </summary>
        public static readonly DependencyProperty OriginalCmWidthProperty;

        /// <summary>
        /// Get or set OriginalCmWidth
        /// </summary>
        public double OriginalCmWidth
        {
            get { return (double)GetValue(OriginalCmWidthProperty); }
            set { SetValue(OriginalCmWidthProperty, value); }
        } // OriginalCmWidth
        /// <summary>
        /// Specifies OriginalCmHeight
        /// </summary>
        public static readonly DependencyProperty OriginalCmHeightProperty;

        /// <summary>
        /// Get or set OriginalCmHeight
        /// </summary>
        public double OriginalCmHeight
        {
            get { return (double)GetValue(OriginalCmHeightProperty); }
            set { SetValue(OriginalCmHeightProperty, value); }
        } // OriginalCmHeight
        /// <summary>
        /// Specifies OriginalInWidth
        /// </summary>
        public static readonly DependencyProperty OriginalInWidthProperty;

        /// <summary>
        /// Get or set OriginalInWidth
        /// </summary>
        public double OriginalInWidth
        {
            get { return (double)GetValue(OriginalInWidthProperty); }
            set { SetValue(OriginalInWidthProperty, value); }
        } // OriginalInWidth
        /// <summary>
        /// Specifies OriginalInHeight
        /// </summary>
        public static readonly DependencyProperty OriginalInHeightProperty;

        /// <summary>
        /// Get or set OriginalInHeight
        /// </summary>
        public double OriginalInHeight
        {
            get { return (double)GetValue(OriginalInHeightProperty); }
            set { SetValue(OriginalInHeightProperty, value); }
        } // OriginalInHeight
        /// <summary>
        /// Specifies MaxPixelWidth
        /// </summary>
        public static readonly DependencyProperty MaxPixelWidthProperty;

        /// <summary>
        /// Get or set MaxPixelWidth
        /// </summary>
        public double MaxPixelWidth
        {
            get { return (double)GetValue(MaxPixelWidthProperty); }
            set { SetValue(MaxPixelWidthProperty, value); }
        } // MaxPixelWidth
        /// <summary>
        /// Specifies MaxPixelHeight
        /// </summary>
        public static readonly DependencyProperty MaxPixelHeightProperty;

        /// <summary>
        /// Get or set MaxPixelHeight
        /// </summary>
        public double MaxPixelHeight
        {
            get { return (double)GetValue(MaxPixelHeightProperty); }
            set { SetValue(MaxPixelHeightProperty, value); }
        } // MaxPixelHeight
        /// <summary>
        /// Specifies MaxCmWidth
        /// </summary>
        public static readonly DependencyProperty MaxCmWidthProperty;

        /// <summary>
        /// Get or set MaxCmWidth
        /// </summary>
        public double MaxCmWidth
        {
            get { return (double)GetValue(MaxCmWidthProperty); }
            set { SetValue(MaxCmWidthProperty, value); }
        } // MaxCmWidth
        /// <summary>
        /// Specifies MaxCmHeight
        /// </summary>
        public static readonly DependencyProperty MaxCmHeightProperty;

        /// <summary>
        /// Get or set MaxCmHeight
        /// </summary>
        public double MaxCmHeight
        {
            get { return (double)GetValue(MaxCmHeightProperty); }
            set { SetValue(MaxCmHeightProperty, value); }
        } // MaxCmHeight
        /// <summary>
        /// Specifies MaxInWidth
        /// </summary>
        public static readonly DependencyProperty MaxInWidthProperty;

        /// <summary>
        /// Get or set MaxInWidth
        /// </summary>
        public double MaxInWidth
        {
            get { return (double)GetValue(MaxInWidthProperty); }
            set { SetValue(MaxInWidthProperty, value); }
        } // MaxInWidth
        /// <summary>
        /// Specifies MaxInHeight
        /// </summary>
        public static readonly DependencyProperty MaxInHeightProperty;

        /// <summary>
        /// Get or set MaxInHeight
        /// </summary>
        public double MaxInHeight
        {
            get { return (double)GetValue(MaxInHeightProperty); }
            set { SetValue(MaxInHeightProperty, value); }
        } // MaxInHeight

        #endregion
        #region Constructors
        /// <summary>
        /// Static constructor
        /// </summary>
        static ScalingControl() {
            // SelectedUnit defaults to 0 and Dpi to 240. ScaleFactor defaults to 2.0, so before
            // any edit the sizes computed on load are twice the original. Editable sizes, Dpi,
            // ScaleFactor and the Max values bind two-way by default, so a plain template binding
            // writes user input back without Mode=TwoWay.
            SelectedUnitProperty = DependencyProperty.Register("SelectedUnit", typeof (int), typeof (ScalingControl), new FrameworkPropertyMetadata(0, OnSelectedUnitPropertyChanged));
            IsSliderPressedProperty = DependencyProperty.Register("IsSliderPressed", typeof (bool), typeof (ScalingControl), new FrameworkPropertyMetadata(false, OnIsSliderPressedPropertyChanged));
            PixelWidthProperty = DependencyProperty.Register("PixelWidth", typeof(int), typeof(ScalingControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandlePixelWidthChanged));
            PixelHeightProperty = DependencyProperty.Register("PixelHeight", typeof(int), typeof(ScalingControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandlePixelHeightChanged));
            DpiProperty = DependencyProperty.Register("Dpi", typeof(int), typeof(ScalingControl), new FrameworkPropertyMetadata(240, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleDpiChanged));
            CmWidthProperty = DependencyProperty.Register("CmWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleCmWidthChanged));
            CmHeightProperty = DependencyProperty.Register("CmHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleCmHeightChanged));
            InWidthProperty = DependencyProperty.Register("InWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleInWidthChanged));
            InHeightProperty = DependencyProperty.Register("InHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleInHeightChanged));
            OriginalSizeTextProperty = DependencyProperty.Register("OriginalSizeText", typeof(string), typeof(ScalingControl), new UIPropertyMetadata());
            ScaleFactorProperty = DependencyProperty.Register("ScaleFactor", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleOriginalWidthHeightScaleChanged));
            // OriginalWidth and OriginalHeight start at the int default 0 and share the full
            // recompute callback with ScaleFactor.
            OriginalWidthProperty = DependencyProperty.Register("OriginalWidth", typeof(int), typeof(ScalingControl), new UIPropertyMetadata(HandleOriginalWidthHeightScaleChanged));
            OriginalHeightProperty = DependencyProperty.Register("OriginalHeight", typeof(int), typeof(ScalingControl), new UIPropertyMetadata(HandleOriginalWidthHeightScaleChanged));
            // The original physical sizes have no callback; they are outputs written by the DPI
            // handler and the full recompute.
            OriginalCmWidthProperty = DependencyProperty.Register("OriginalCmWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0));
            OriginalCmHeightProperty = DependencyProperty.Register("OriginalCmHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0));
            OriginalInWidthProperty = DependencyProperty.Register("OriginalInWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0));
            OriginalInHeightProperty = DependencyProperty.Register("OriginalInHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0));
            MaxPixelWidthProperty = DependencyProperty.Register("MaxPixelWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            MaxPixelHeightProperty = DependencyProperty.Register("MaxPixelHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            MaxCmWidthProperty = DependencyProperty.Register("MaxCmWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            MaxCmHeightProperty = DependencyProperty.Register("MaxCmHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            MaxInWidthProperty = DependencyProperty.Register("MaxInWidth", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            MaxInHeightProperty = DependencyProperty.Register("MaxInHeight", typeof(double), typeof(ScalingControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            // Points the default style key at this type so the control's template is looked up by
            // type in the theme resources.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ScalingControl), new FrameworkPropertyMetadata(typeof (ScalingControl)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ScalingControl() {
            // Loaded lifts the IsLoaded guard in practice: every size callback does nothing until
            // then, and HandleLoaded performs the first full computation.
            Loaded += HandleLoaded;
        } // ScalingControl

        /// <summary>
        /// Loaded can fire again when the control is re-attached to the visual tree; each time all
        /// sizes are recomputed from ScaleFactor, the originals and Dpi.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e) {
            HandleOriginalWidthHeightScaleChanged(this, default(DependencyPropertyChangedEventArgs));
        } // HandleLoaded

        #endregion
        #region Other members
        /// <summary>
        /// Applies style
        /// </summary>
        public override void OnApplyTemplate() {
            // Unhooks the previous slider before looking up the new part, since the template can
            // be applied more than once; otherwise the old editor would still drive
            // IsSliderPressed.
            base.OnApplyTemplate();
            if (_editor != null)
                _editor.IsSliderPressedChanged -= _editor_IsSliderPressedChanged;
            // A missing part, or one of another type, yields null and slider forwarding is simply
            // not wired.
            _editor = GetTemplateChild("PART_ScaleSlider") as PropertyValueEditor;
            if (_editor != null)
                _editor.IsSliderPressedChanged += _editor_IsSliderPressedChanged;
            FrameworkElement pixelsRoot = GetTemplateChild("PixelsRoot") as FrameworkElement;
            FrameworkElement resolutionRoot = GetTemplateChild("ResolutionRoot") as FrameworkElement;
            FrameworkElement resolutionText = GetTemplateChild("ResolutionText") as FrameworkElement;
            // PixelsRoot is shown when IsPro is false and collapsed when it is true, while
            // ResolutionText and ResolutionRoot use the opposite mapping, so only one group is
            // visible at a time; each part is optional.
            if (pixelsRoot != null) {
                pixelsRoot.SetBinding(VisibilityProperty, new Binding("IsPro") { Source = AppEnvironment.Current, Converter = new BoolValueConverter { TrueValue = Visibility.Collapsed, FalseValue = Visibility.Visible } });
            } // if
            if (resolutionText != null) {
                resolutionText.SetBinding(VisibilityProperty, new Binding("IsPro") { Source = AppEnvironment.Current, Converter = new BooleanToVisibilityConverter() });
            } // if
            if (resolutionRoot != null) {
                resolutionRoot.SetBinding(VisibilityProperty, new Binding("IsPro") { Source = AppEnvironment.Current, Converter = new BooleanToVisibilityConverter() });
            } // if
            // LastUnit of -1 means no unit has been saved yet; the first run then picks 1 for
            // metric regions and 2 otherwise, based on the current region.
            if (Settings.Default.LastUnit != -1)
                SelectedUnit = Settings.Default.LastUnit;
            else
                SelectedUnit = RegionInfo.CurrentRegion.IsMetric ? 1 : 2;
            // HandleDpiChanged runs only if this differs from the current Dpi; while the control
            // isn't loaded it returns early and the Loaded recompute uses this value.
            Dpi = Settings.Default.LastDpi;
            // Saved explicitly so the unit is persisted even when SelectedUnit already held it and
            // no change callback ran.
            Settings.Default.LastUnit = SelectedUnit;
            Settings.Default.Save();
        } // OnApplyTemplate

        /// <summary>
        /// Mirrors the slider part's pressed state onto IsSliderPressed, whose change callback then
        /// raises this control's own IsSliderPressedChanged event.
        /// </summary>
        private void _editor_IsSliderPressedChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            IsSliderPressed = e.NewValue;
        } // _editor_IsSliderPressedChanged

        #endregion
    } // ScalingControl
} // NGPR.Controls
