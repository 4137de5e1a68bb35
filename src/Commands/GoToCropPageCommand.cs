/*
 * Opens a crop page for the given bitmap. A CroppedBitmap is unwrapped, so the page gets the
 * underlying source with the existing crop rectangle preselected; any other bitmap gets its full
 * pixel bounds.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using NGPR.Pages;

namespace NGPR.Commands
{
    public class GoToCropPageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            var p = new CropPage();
            var s = parameter as BitmapSource;
            if (s == null) return;
            var cropped = s as CroppedBitmap;
            if (cropped != null)
            {
                Int32Rect cRect = cropped.SourceRect;
                // Example: a SourceRect of (10, 20, 300, 200) becomes a Rect with the same
                // numbers.
                p.CropRect = new Rect(cRect.X, cRect.Y, cRect.Width, cRect.Height);
                p.BitmapSource = cropped.Source;
            }
            else
            {
                p.CropRect = new Rect(0, 0, s.PixelWidth, s.PixelHeight);
                p.BitmapSource = s;
            }
            MainZone.Child = p;
        }
    }
}
