using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NGPR.Commands;
using NGPR.Properties;

namespace NGPR.Controls
{
	public sealed class AboutControl : Control
	{
		static AboutControl()
		{
			CopyrightProperty = DependencyProperty.Register("Copyright", typeof (string), typeof (AboutControl),
			                                                new FrameworkPropertyMetadata(null));
            // Makes WPF look up the default style keyed to this type, which supplies the template
            // and its parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AboutControl), new FrameworkPropertyMetadata(typeof(AboutControl)));
		}
		public AboutControl()
		{
			CloseCommand = new RelayCommand(HandleCloseCommand);
			HelpCommand = new RelayCommand(HandleHelpCommand);
            WebsiteCommand = new RelayCommand(HandleWebsiteCommand);
            OnlineSupportCommand = new RelayCommand(HandleOnlineSupportCommand);

            Copyright = string.Format(NGPR.Properties.Resources.Copyright, Settings.Default.ApplicationName, Settings.Default.Copyright, Assembly.GetExecutingAssembly().GetName().Version.ToString());
		}

		#region Command handlers

		private static void HandleCloseCommand(Object obj)
		{
            // The hard cast throws InvalidCastException if the application's main window is some
            // other type.
            var mainWindow = (MainWindow)Application.Current.MainWindow;
			mainWindow.ModalLayerContent = null;
		}

        private static void HandleHelpCommand(Object obj)
        {
            var appDirectory = Assembly.GetExecutingAssembly().Location;
            appDirectory = Path.GetDirectoryName(appDirectory);
            var helpFilePath = Path.Combine(appDirectory, "Documentation");
            // The path is the folder of the executing assembly plus Documentation, then Help.chm
            // for the pro edition or HelpStd.chm otherwise.
            helpFilePath = Path.Combine(helpFilePath, AppEnvironment.Current.IsPro ? "Help.chm" : "HelpStd.chm");
            Process.Start(helpFilePath);
        }

        private static void HandleWebsiteCommand(Object obj)
        {
            // The link comes from settings and is passed as-is to Process.Start.
            Process.Start(Settings.Default.WebsiteLink);
        }

        private static void HandleOnlineSupportCommand(Object obj)
        {
            Process.Start(Settings.Default.OnlineSupportLink);
        }
        #endregion // Command handlers

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are detached from the previous template's checkbox so re-templating leaves
            // no stale subscriptions that would still write settings.
            if (_showStartupWizard != null)
            {
                _showStartupWizard.Checked -= _showStartupWizard_Checked;
                _showStartupWizard.Unchecked -= _showStartupWizard_Unchecked;
            }
            _showStartupWizard = GetTemplateChild("PART_ShowStartupWizard") as CheckBox;
            if (_showStartupWizard != null)
            {
                // The initial state is set before the handlers are attached, so loading the
                // template does not trigger a save.
                _showStartupWizard.IsChecked = Settings.Default.IsWizardVisible;
                _showStartupWizard.Checked += _showStartupWizard_Checked;
                _showStartupWizard.Unchecked += _showStartupWizard_Unchecked;
            }
        }

        #endregion


        private CheckBox _showStartupWizard;

        private void _showStartupWizard_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsWizardVisible = false;
            Settings.Default.Save();
        }

        private void _showStartupWizard_Checked(object sender, RoutedEventArgs e)
        {
            // Checking also turns zone info back on, while unchecking leaves that setting
            // unchanged.
            Settings.Default.IsWizardVisible = true;
            Settings.Default.IsZoneInfoVisible = true;
            Settings.Default.Save();
        }

        #region Properties


        /// <summary>
        /// Plain properties assigned once in the constructor, with no change notification to
        /// bindings.
        /// </summary>
        public ICommand CloseCommand { get; set; }
        public ICommand HelpCommand { get; set; }
        public ICommand WebsiteCommand { get; set; }
        public ICommand OnlineSupportCommand { get; set; }

        #endregion // Properties
        #region Copyright

        /// <summary>
        /// The copyright text displayed by this control.
        /// </summary>
        public string Copyright
		{
			get { return (string)GetValue(CopyrightProperty); }
			set { SetValue(CopyrightProperty, value); }
		}

		/// <summary>
		/// Identifies the Copyright dependency property.
		/// </summary>
		public static readonly DependencyProperty CopyrightProperty;

		#endregion // Copyright


    }
}
