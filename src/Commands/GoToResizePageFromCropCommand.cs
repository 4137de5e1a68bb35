/*
 * Shows the shared resize page in the main zone, creating it on first use. When the parameter is a
 * BitmapSource, it first becomes that page's image; any other parameter leaves the image as it
 * was.
 */
using System.Windows.Media.Imaging;

namespace NGPR.Commands
{
    public class GoToResizePageFromCropCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            if (MainWindow.ResizePage == null)
            {
                MainWindow.ResizePage = new Pages.ResizePage();
            }

            var bitmapSource = parameter as BitmapSource;
            if (bitmapSource != null)
            {
                // Save the original source
                MainWindow.ResizePage.BitmapSource = bitmapSource;
            }

            MainZone.Child = MainWindow.ResizePage;
        }
    }

}
