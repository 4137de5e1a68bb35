/*
 * Main window code: holds the page area, a modal overlay and the resize page. Closing is
 * intercepted once: a crop page is left for the resize page first, and if the selected filter has
 * undoable changes the user may save them as a preset, which cancels this close and closes again
 * when ModalLayerContentEmptyCommand is invoked. The help command opens a compiled help file
 * chosen by edition.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NGPR.Commands;
using NGPR.Pages;
using AppProperties = NGPR.Properties.Settings;

namespace NGPR
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
        /// <summary>
        /// Setting ModalLayerContent shows its element in the ModalLayer overlay; setting null
        /// collapses the overlay.
        /// </summary>
        public static readonly DependencyProperty ModalLayerContentProperty = DependencyProperty.Register("ModalLayerContent", typeof(FrameworkElement), typeof(MainWindow), new UIPropertyMetadata(HandleModalLayerContentChanged));
        public static readonly DependencyProperty ResizePageProperty = DependencyProperty.Register("ResizePage", typeof(ResizePage), typeof(MainWindow), new UIPropertyMetadata());

        /// <summary>
        /// Set on the first close attempt, so the second Close issued after the preset is saved
        /// skips the prompt and closes.
        /// </summary>
        private bool _isClosing;

        public MainWindow()
        {
            InitializeComponent();
            Title = AppProperties.Default.ApplicationName;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!_isClosing)
            {
                _isClosing = true;

                // Running GoToResizePageCommand with null leaves the crop page before the
                // unsaved-changes check.
                if (MainZone.Child is CropPage)
                {
                    var command = Application.Current.FindResource("GoToResizePageCommand") as GoToResizePageCommand;
                    if (command != null) command.Execute(null);
                }

                // Each link is checked because the page, tile or filter may be absent; the prompt
                // appears only when the filter's undo history can be undone.
                if (ResizePage != null && ResizePage.SelectedFilterTile != null && ResizePage.SelectedFilterTile.SelectedFilter != null && ResizePage.SelectedFilterTile.SelectedFilter.UndoService.CanUndo)
                {
                    var r = MessageBox.Show(Properties.Resources.SavePresetWhileClosing, Application.Current.MainWindow.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (r == MessageBoxResult.Yes)
                    {
                        // The command is set before saving so that its invocation calls Close
                        // again; this close is cancelled in the meantime.
                        ModalLayerContentEmptyCommand = new RelayCommand(HandleModalLayerContentEmpty);
                        var cmd = Application.Current.FindResource("SavePresetCommand") as SavePresetCommand;
                        cmd.Execute(ResizePage.SelectedFilterTile);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Reached on No, on the second close, or when there is nothing to save; the window
            // then closes normally.
            base.OnClosing(e);
        }

        public ICommand ModalLayerContentEmptyCommand { get; private set; }

        private void HandleModalLayerContentEmpty(object obj)
        {
            Close();
        }

        public FrameworkElement ModalLayerContent
        {
            get { return (FrameworkElement)GetValue(ModalLayerContentProperty); }
            set { SetValue(ModalLayerContentProperty, value); }
        }

        static void HandleModalLayerContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = (MainWindow)d;
            var fe = (FrameworkElement)e.NewValue;
            _this.ModalLayer.Visibility = fe == null ? Visibility.Collapsed : Visibility.Visible;
            _this.ModalLayer.Child = fe;
        }

        public ResizePage ResizePage
        {
            get { return (ResizePage)GetValue(ResizePageProperty); }
            set { SetValue(ResizePageProperty, value); }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Help.chm is used for Pro and HelpStd.chm otherwise, both in a Documentation folder
            // beside the executable; a missing file or failed start is ignored.
            var documentationPath = Assembly.GetExecutingAssembly().Location;
            documentationPath = Path.GetDirectoryName(documentationPath);
            documentationPath = Path.Combine(documentationPath, "Documentation");
            documentationPath = Path.Combine(documentationPath, AppEnvironment.Current.IsPro ? "Help.chm" : "HelpStd.chm");
            try
            {
                Process.Start(documentationPath);
            }
            catch (Exception)
            {
                // Do nothing
            }
        }
	}
}
