/*
 * Redoes the selected filter's last undone change through its undo service. The command is enabled
 * only when every link from the main window to that filter exists and CanRedo is true. Invalidate
 * lets other code make the shared RedoCommand resource re-check whether it can run.
 */
using System.Windows;

namespace NGPR.Commands
{
    /// <summary>Command to initiate a Redo request</summary>
    public sealed class RedoCommand : BaseCommand
    {
        protected override bool CanExecuteOverride(object parameter)
        {
            // Require the original image before any redo
            return (MainWindow != null)
                && (MainWindow.ResizePage != null)
                && (MainWindow.ResizePage.SelectedFilterTile != null)
                && (MainWindow.ResizePage.SelectedFilterTile.SelectedFilter != null)
                && (MainWindow.ResizePage.SelectedFilterTile.SelectedFilter.UndoService.CanRedo);
        }

        public static void Invalidate()
        {
            // TryFindResource yields null rather than throwing when the key is absent, so the
            // command is then left alone.
            var redoCommand = Application.Current.TryFindResource("RedoCommand") as BaseCommand;
            if (redoCommand != null)
            {
                redoCommand.InvalidateCommand();
            }
        }

        protected override void OnExecute(object parameter)
        {
            MainWindow.ResizePage.SelectedFilterTile.SelectedFilter.UndoService.Redo();
        }
    }
}
