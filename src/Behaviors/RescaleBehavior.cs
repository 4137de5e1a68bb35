namespace NGPR.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    [StyleTypedProperty(Property = "AdornerStyle", StyleTargetType = typeof(RescaleAdorner))]
    public class RescaleBehavior : AdornedBehavior<FrameworkElement, RescaleAdorner>
    {
        /// <summary>
        /// Identifies the <see cref="AllowFlip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowFlipProperty = DependencyProperty.Register("AllowFlip",
            typeof (bool),
            typeof(RescaleBehavior),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="IsCentered"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCenteredProperty = DependencyProperty.Register("IsCentered",
            typeof(bool),
            typeof(RescaleBehavior),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsKeepAspectRatioOnCornerThumbs"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsKeepAspectRatioOnCornerThumbsProperty =
            DependencyProperty.Register("IsKeepAspectRatioOnCornerThumbs",
                typeof (bool),
                typeof (RescaleBehavior),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="KeepAspectRatio"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty KeepAspectRatioProperty = DependencyProperty.Register(
            "KeepAspectRatio", typeof (bool), typeof (RescaleBehavior), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the adorned object can be flipped or not.
        /// </summary>
        public bool AllowFlip
        {
            get { return (bool) GetValue(AllowFlipProperty); }
            set { SetValue(AllowFlipProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the adorned object is scaled based on its center or not.
        /// </summary>
        public bool IsCentered
        {
            get { return (bool)GetValue(IsCenteredProperty); }
            set { SetValue(IsCenteredProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to override keep aspect ratio behavior on the corner thumbs or not.
        /// </summary>
        public bool IsKeepAspectRatioOnCornerThumbs
        {
            get { return (bool)GetValue(IsKeepAspectRatioOnCornerThumbsProperty); }
            set { SetValue(IsKeepAspectRatioOnCornerThumbsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to keep the aspect ratio or not. Hold down the Shift key to temporarily override this propertys behavior.
        /// </summary>
        public bool KeepAspectRatio
        {
            get { return (bool)GetValue(KeepAspectRatioProperty); }
            set { SetValue(KeepAspectRatioProperty, value); }
        }

        protected override RescaleAdorner OnRequestAdorner()
        {
            Adorner = new RescaleAdorner
            {
                RescaleBehavior = this
            };

            Adorner.SetValue(KeepAspectRatioProperty, GetValue(KeepAspectRatioProperty));
            Adorner.SetValue(AllowFlipProperty, GetValue(AllowFlipProperty));

            return Adorner;
        }

        public event RescaleEventHandler RescaleCompleted;

        protected virtual void OnRescaleCompleted(RescaleEventArgs e)
        {
            if (RescaleCompleted != null) RescaleCompleted(this, e);
        }

        internal void RaiseRescaleCompleted(RescaleEventArgs e)
        {
            OnRescaleCompleted(e);
        }

        public event RescaleEventHandler RescaleStarted;

        protected virtual void OnRescaleStarted(RescaleEventArgs e)
        {
            if (RescaleStarted != null) RescaleStarted(this, e);
        }

        internal void RaiseRescaleStarted(RescaleEventArgs e)
        {
            OnRescaleStarted(e);
        }

        public event RescaleEventHandler Rescaling;

        protected virtual void OnRescaling(RescaleEventArgs e)
        {
            if (Rescaling != null) Rescaling(this, e);
        }

        internal void RaiseRescaling(RescaleEventArgs e)
        {
            OnRescaling(e);
        }
    }
}
