/*
 * Removes the given Preset from the selected filter tile; it does nothing without a tile or a
 * Preset parameter.
 */
using NGPR.Controls;
using NGPR.Filters;

namespace NGPR.Commands
{
    public class DeletePresetCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            FilterTile tile = MainWindow.ResizePage.SelectedFilterTile;
            if (tile == null) return;

            var f = parameter as Preset;
            if (f == null) return;
            tile.Presets.Remove(f);
        }
    }
}
