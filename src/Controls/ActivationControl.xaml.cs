using System;
using System.Windows;
using System.Windows.Controls;

namespace NGPR.Controls
{
    /// <summary>
    /// The trial notice shown in the modal layer: activate, or go on (NoText).
    /// </summary>
    public partial class ActivationControl : UserControl
    {
        public ActivationControl()
        {
            InitializeComponent();
        }

        public Action ActivateCallback { get; set; }
        public Action CancelCallback { get; set; }

        /// <summary>
        /// The decline button's text.
        /// </summary>
        public string NoText
        {
            get { return (string)NoButton.Content; }
            set { NoButton.Content = value; }
        }

        /// <summary>
        /// Closes the modal layer first, then calls the callback, which may open the next one.
        /// </summary>
        internal static void CloseModalLayer(Action callback)
        {
            ((MainWindow)Application.Current.MainWindow).ModalLayerContent = null;
            if (callback != null)
            {
                callback();
            }
        }

        void Activate_Click(object sender, RoutedEventArgs e)
        {
            CloseModalLayer(ActivateCallback);
        }

        void No_Click(object sender, RoutedEventArgs e)
        {
            CloseModalLayer(CancelCallback);
        }
    }
}
