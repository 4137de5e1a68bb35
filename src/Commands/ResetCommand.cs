/*
 * Calls ResetUndoRedo on the selected filter's undo service. The command is enabled only when
 * every link from the main window to that filter exists and CanReset is true. Invalidate finds the
 * shared ResetCommand resource and makes it re-check whether it can run.
 */
using System.Windows;

namespace NGPR.Commands
{
    /// <summary>Command to initiate a Reset request</summary>
    public sealed class ResetCommand : BaseCommand
    {
        protected override bool CanExecuteOverride(object parameter)
        {
            // Require the original image before any undo (or it's a Reset !)
            return (MainWindow != null)
                && (MainWindow.ResizePage != null)
                && (MainWindow.ResizePage.SelectedFilterTile != null)
                && (MainWindow.ResizePage.SelectedFilterTile.SelectedFilter != null)
                && (MainWindow.ResizePage.SelectedFilterTile.SelectedFilter.UndoService.CanReset);
        }

        public static void Invalidate()
        {
            // An absent resource, or one that is not a BaseCommand, is ignored.
            var resetCommand = Application.Current.TryFindResource("ResetCommand") as BaseCommand;
            if (resetCommand != null)
            {
                resetCommand.InvalidateCommand();
            }
        }

        protected override void OnExecute(object parameter)
        {
            MainWindow.ResizePage.SelectedFilterTile.SelectedFilter.UndoService.ResetUndoRedo();
        }
    }
}
