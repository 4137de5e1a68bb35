using NGPR.Pages;

namespace NGPR.Commands
{
    /// <summary>Command to display the Resize Page</summary>
    /// <remarks>Passed parameter is a single photo, or an array of photos</remarks>
    public class GoToResizePageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            if (MainWindow.ResizePage == null)
            {
                MainWindow.ResizePage = new ResizePage();
            }

            if (parameter != null)
            {
                MainWindow.ResizePage.SetPhotos(parameter as Photo[] ?? new[] { (Photo)parameter });
            }

            MainZone.Child = MainWindow.ResizePage;
        }
    }
}
