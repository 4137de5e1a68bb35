/*
 * Assigns a new AboutControl as the main window's modal layer content.
 */
using System.Windows;
using NGPR.Controls;

namespace NGPR.Commands
{
    public class GoToAboutPageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            ((MainWindow)Application.Current.MainWindow).ModalLayerContent = new AboutControl();
        }
    }
}
