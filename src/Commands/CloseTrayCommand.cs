/*
 * Unchecks the resize page's main menu button, which closes the tray.
 */
namespace NGPR.Commands
{
    public sealed class CloseTrayCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            MainWindow.ResizePage.mainMenuButton.IsChecked = false;
        }
    }
}
