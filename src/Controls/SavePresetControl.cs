namespace NGPR.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using NGPR.Commands;
    using System.IO;
    using System.Windows.Data;
    using NGPR.Filters;

    /// <summary>
    /// Save preset control
    /// </summary>
    public class SavePresetControl : Control
    {
        /// <summary>
        /// Preset name property
        /// </summary>
        public static readonly DependencyProperty PresetNameProperty;

        /// <summary>
        /// Preset description property
        /// </summary>
        public static readonly DependencyProperty PresetDescriptionProperty;

        #region Constructors

        /// <summary>
        /// Static initializer
        /// </summary>
        static SavePresetControl() {
            PresetDescriptionProperty = DependencyProperty.Register("PresetDescription", typeof (string), typeof (SavePresetControl), new UIPropertyMetadata());
            PresetNameProperty = DependencyProperty.Register("PresetName", typeof (string), typeof (SavePresetControl), new UIPropertyMetadata());
            DefaultStyleKeyProperty.OverrideMetadata(typeof (SavePresetControl), new FrameworkPropertyMetadata(typeof (SavePresetControl)));
        } // SavePresetControl

        /// <summary>
        /// Constructor
        /// </summary>
        public SavePresetControl() {
            CancelCommand = new RelayCommand(HandleCancelCommand);
            SaveCommand = new RelayCommand(HandleSaveCommand);
        } // SavePresetControl

        #endregion

        #region Event handlers
        
        /// <summary>
        /// Handle cancel command
        /// </summary>
        /// <param name="obj">Not used</param>
        private static void HandleCancelCommand(object obj) {
            var mainWindow = (MainWindow) Application.Current.MainWindow;
            mainWindow.ModalLayerContent = null;
            if (mainWindow.ModalLayerContentEmptyCommand != null) {
                mainWindow.ModalLayerContentEmptyCommand.Execute(null);
            } // if
        } // HandleCancelCommand

        /// <summary>
        /// Handle save command
        /// </summary>
        /// <param name="obj">Not used</param>
        private void HandleSaveCommand(object obj) {
            string presetName = PresetName;
            if (string.IsNullOrWhiteSpace(presetName)) {
                MessageBox.Show(Properties.Resources.PresetNameCannotBeEmpty, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            } // if
            if (presetName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) {
                MessageBox.Show(Properties.Resources.SomeCharInPresetNameAreInvalid, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            } // if
            ListCollectionView view = FilterTile.Presets;
            var collection = (PresetCollection) view.SourceCollection;
            Preset preset = collection.Find(presetName);
            if (preset == null || !preset.IsDeletable) {
                collection.Add(preset = new Preset(collection) {IsDeletable = true, Name = presetName, Description = PresetDescription});
            } // if
            preset.Description = PresetDescription;
            preset.Save(FilterTile.SelectedFilter);
            view.MoveCurrentTo(preset);
            HandleCancelCommand(null);
        } // HandleSaveCommand

        #endregion

        #region Public properties
        
        /// <summary>
        /// Return the command bound to cancel button
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Parent control
        /// </summary>
        public FilterTile FilterTile { get; set; }

        /// <summary>
        /// Get or set preset description
        /// </summary>
        public string PresetDescription {
            get { return (string) GetValue(PresetDescriptionProperty); }
            set { SetValue(PresetDescriptionProperty, value); }
        } // PresetDescription

        /// <summary>
        /// Get or set preset name
        /// </summary>
        public string PresetName {
            get { return (string) GetValue(PresetNameProperty); }
            set { SetValue(PresetNameProperty, value); }
        } // PresetName

        /// <summary>
        /// Return the command bound to save button
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        #endregion
    } // SavePresetControl
} // NGPR.Controls
