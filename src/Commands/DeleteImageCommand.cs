/*
 * Removes the parameter from the resize page's photo collection; null is ignored.
 */
namespace NGPR.Commands
{
    public sealed class DeleteImageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            if (parameter == null) return;
            MainWindow.ResizePage.Photos.Remove(parameter);
        }
    }
}
