using System.Windows;
using NGPR.Controls;

namespace NGPR.Commands
{
    /// <summary>Command to save the current filter settings (as a Preset)</summary>
    /// <remarks>Depending on the current Preset, the name and description may be pre-filled or empty</remarks>
    public class SavePresetCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            var filterTile = parameter as FilterTile;
            if (filterTile == null)
            {
                return;
            }

            var currentPreset = filterTile.Presets.CurrentItem as Filters.Preset;
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ModalLayerContent = new SavePresetControl
            {
                FilterTile = filterTile,
                PresetName = (currentPreset == null ? null : currentPreset.Name) ?? Properties.Resources.NewPreset,
                PresetDescription = (currentPreset == null ? null : currentPreset.Description) ?? string.Empty
            };
        }
    }
}
