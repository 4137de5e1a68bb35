/*
 * Reads the slider when Save is pressed, closes the modal layer and passes the quality to
 * SaveCallback if one is set; Cancel only closes the layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NGPR.Controls
{
    /// <summary>
    /// Asks for the JPEG quality (1-100); Save closes the modal layer and calls SaveCallback.
    /// </summary>
    public partial class JpegSettingsControl : UserControl
    {
        public JpegSettingsControl()
        {
            InitializeComponent();
        }

        public Action<int> SaveCallback { get; set; }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            // The cast truncates, so a slider resting at 87.9 gives quality 87.
            var quality = (int)QualitySlider.Value;
            ActivationControl.CloseModalLayer(null);
            if (SaveCallback != null)
            {
                SaveCallback(quality);
            }
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ActivationControl.CloseModalLayer(null);
        }
    }
}
