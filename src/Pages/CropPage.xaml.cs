/*
 * Shows BitmapSource in CropImage and, in HandleLoaded, lays a CropAdorner over it, bounded by the
 * bitmap's pixel size and starting at CropRect. The adorner's RectChanged keeps CropRect current.
 * Ok_Click cuts CropRect out of the bitmap with CroppedBitmap and passes the result to the
 * GoToResizePageFromCropCommand resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using NGPR.Adorners;

namespace NGPR.Pages
{
    /// <summary>
    /// Crops BitmapSource: CropRect, in pixels, is edited with a CropAdorner over the image.
    /// </summary>
    public partial class CropPage : UserControl
    {
        private CropAdorner _adorner;

        public CropPage()
        {
            InitializeComponent();
        }

        public Rect CropRect { get; set; }

        public BitmapSource BitmapSource
        {
            get { return (BitmapSource)CropImage.Source; }
            set { CropImage.Source = value; }
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Builds the adorner at most once; with no bitmap yet, a later call can still build
            // it.
            if (_adorner != null || BitmapSource == null)
            {
                return;
            }
            _adorner = new CropAdorner(CropImage, new Rect(0, 0, BitmapSource.PixelWidth, BitmapSource.PixelHeight), CropRect);
            _adorner.RectChanged += (s, args) => CropRect = args.NewValue;
            AdornerLayer.GetAdornerLayer(CropImage).Add(_adorner);
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The casts truncate, so X 10.7 becomes 10 and width 99.9 becomes 99.
            var rect = new Int32Rect((int)CropRect.X, (int)CropRect.Y, (int)CropRect.Width, (int)CropRect.Height);
            var command = (ICommand)Application.Current.FindResource("GoToResizePageFromCropCommand");
            command.Execute(new CroppedBitmap(BitmapSource, rect));
        }
    }
}
