/*
 * Rotates the BitmapSource parameter by -90 degrees, which in WPF is counter-clockwise, through a
 * TransformedBitmap and sets the result as the resize page's image. A null or non-bitmap parameter
 * does nothing.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NGPR.Commands
{
    public class Rotate90CCWCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            var bitmapSource = parameter as BitmapSource;
            if (bitmapSource == null)
            {
                return;
            }

            Transform xform = new RotateTransform(-90);
            var rotatedSource = new TransformedBitmap();
            // Source and Transform are set between BeginInit and EndInit so that the
            // TransformedBitmap is built once with both applied.
            rotatedSource.BeginInit();
            rotatedSource.Source = bitmapSource;
            rotatedSource.Transform = xform;
            rotatedSource.EndInit();
            MainWindow.ResizePage.BitmapSource = rotatedSource;
        }
    }
}
