/*
 * Modal panel that asks for a batch's export folder and image format. The constructor fills the
 * format list from the names in a resource string. Save first checks that the folder exists and
 * stores it in the settings. It then sets FileExtension and EncoderFactory from the selected
 * format and only after that calls SaveCallback with this control, so the callback reads those two
 * values from it. Cancel closes the modal layer without calling any callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NGPR.Properties;

namespace NGPR.Controls
{
    /// <summary>
    /// Asks for the batch's folder and format; Save hands them to SaveCallback.
    /// </summary>
    public partial class BatchSaveControl : UserControl
    {
        /// <summary>
        /// In the order of the SaveFilters resource: JPEG, PNG, TIFF, BMP.
        /// </summary>
        private static readonly string[] Extensions = { ".jpg", ".png", ".tif", ".bmp" };

        public BatchSaveControl()
        {
            InitializeComponent();
            // SaveFilters is "name|pattern|name|pattern...": the names are the format choices.
            FormatBox.ItemsSource = Properties.Resources.SaveFilters.Split('|').Where((s, i) => i % 2 == 0).ToArray();
            // Starts on the first format, JPEG.
            FormatBox.SelectedIndex = 0;
        }

        public string ExportFolder
        {
            get { return FolderBox.Text; }
            set { FolderBox.Text = value; }
        }

        public string FileExtension { get; set; }
        public Func<BitmapEncoder> EncoderFactory { get; set; }
        public Action<BatchSaveControl> SaveCallback { get; set; }

        private static BitmapEncoder CreateEncoder(int index)
        {
            switch (index)
            {
                case 1:
                    return new PngBitmapEncoder();
                case 2:
                    return new TiffBitmapEncoder();
                case 3:
                    return new BmpBitmapEncoder();
                default:
                    // Index 0, JPEG, and any other index not listed above land here, at top
                    // quality.
                    return new JpegBitmapEncoder { QualityLevel = 100 };
            }
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(ExportFolder))
            {
                MessageBox.Show(Properties.Resources.FolderDoesNotExist, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The folder is saved before the callback runs, so it is remembered whatever the
            // callback does.
            Settings.Default.ExportDirectory = ExportFolder;
            Settings.Default.Save();

            var index = FormatBox.SelectedIndex;
            // Extensions is looked up by position, so the formats in SaveFilters must match it in
            // count and order, with an index from 0 to 3.
            FileExtension = Extensions[index];
            // The local index is captured, so the format chosen at click time holds even if the
            // box changes later. Each call builds a fresh encoder, because a BitmapEncoder can be
            // saved only once.
            EncoderFactory = () => CreateEncoder(index);
            if (SaveCallback != null)
            {
                SaveCallback(this);
            }
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Passing null only closes the modal layer.
            ActivationControl.CloseModalLayer(null);
        }
    }
}
