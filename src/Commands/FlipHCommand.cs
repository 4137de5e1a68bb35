/*
 * Mirrors the given bitmap left to right with a TransformedBitmap and sets it as the resize page's
 * image; parameters that are not a BitmapSource are ignored.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NGPR.Commands
{
    public class FlipHCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            var s = parameter as BitmapSource;
            if (s == null) return;

            Transform transform = new ScaleTransform(-1, 1);

            var bitmap = new TransformedBitmap();

            // The source and the transform take effect together at EndInit.
            bitmap.BeginInit();
            bitmap.Source = s;
            bitmap.Transform = transform;
            bitmap.EndInit();

            MainWindow.ResizePage.BitmapSource = bitmap;
        }
    }
}
