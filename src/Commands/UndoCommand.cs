/*
 * Undoes the selected filter's last change through its undo service. The command is enabled only
 * when every link from the main window to that filter exists and CanUndo is true. Invalidate makes
 * the shared UndoCommand resource re-check whether it can run.
 */
using System.Windows;

namespace NGPR.Commands
{
    /// <summary>Command to initiate an Undo request</summary>
    public sealed class UndoCommand : BaseCommand
    {
        protected override bool CanExecuteOverride(object parameter)
        {
            // Require the original image before any undo
            return (MainWindow != null)
                && (MainWindow.ResizePage != null)
                && (MainWindow.ResizePage.SelectedFilterTile != null)
                && (MainWindow.ResizePage.SelectedFilterTile.SelectedFilter != null)
                && (MainWindow.ResizePage.SelectedFilterTile.SelectedFilter.UndoService.CanUndo);
        }

        public static void Invalidate()
        {
            // TryFindResource yields null for an absent key, and then nothing is invalidated.
            var undoCommand = Application.Current.TryFindResource("UndoCommand") as BaseCommand;
            if (undoCommand != null)
            {
                undoCommand.InvalidateCommand();
            }
        }

        protected override void OnExecute(object parameter)
        {
            MainWindow.ResizePage.SelectedFilterTile.SelectedFilter.UndoService.Undo();
        }
    }
}
