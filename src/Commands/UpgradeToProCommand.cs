/*
 * Opens an upgrade page when the registry holds an UpgradeUrl value, then shows the serial-entry
 * dialog centred on and owned by the main window. This call passes true as the second OnAppInit
 * argument. Only when OnAppInit returns true are the trial, pro and personal-photo flags in
 * AppEnvironment replaced from the dialog's result.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using NGPR.Controls;
using NGPR.Properties;

namespace NGPR.Commands
{
    public class UpgradeToProCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            // Open the UpgradeUrl if any
            string upgradeUrl;
            (Application.Current as App).TryGetRegistryKey(Settings.Default.RegistryKey, "UpgradeUrl", out upgradeUrl);
            // When no URL was read, the browser step is skipped and the dialog still opens.
            if (!string.IsNullOrEmpty(upgradeUrl))
            {
                Process.Start(new ProcessStartInfo(upgradeUrl));
            }

            // Get the current form handle
            var mainWindowHandle = new WindowInteropHelper(Application.Current.MainWindow);

            // Build the form
            var eSerialForm = new EnterSerialDialog(Settings.Default.ApplicationName, Settings.Default.RegistryKey, Settings.Default.SerialID, mainWindowHandle.Handle)
                                  {
                                      // Center to main window
                                      WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                      Owner = Application.Current.MainWindow
                                  };

            if (eSerialForm.OnAppInit(false, true))
            {
                AppEnvironment.Current.IsTrial = eSerialForm.IsTrial;
                AppEnvironment.Current.IsPro = (eSerialForm.Custom & 0x1u) != 0;
                // Without a trial, personal photos are allowed. In trial they are allowed only
                // while bit 0x10000 of Custom is clear. For example, a trial with Custom = 0x1
                // gives IsPro true and AllowPersonalPhotos true.
                AppEnvironment.Current.AllowPersonalPhotos = !eSerialForm.IsTrial || ((eSerialForm.Custom & 0x10000u) == 0);
            }
        }
    }
}
