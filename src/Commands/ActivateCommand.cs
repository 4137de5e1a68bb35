/*
 * Opens a purchase page when the registry holds a PurchaseUrl value, then shows a serial-entry
 * dialog owned by and centred on the main window. The dialog's licence result is copied into the
 * shared AppEnvironment flags. The flags change only when OnAppInit returns true, so a false
 * return leaves the current trial and pro state as it was.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using NGPR.Controls;
using NGPR.Properties;

namespace NGPR.Commands
{
    public class ActivateCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            // Open the PurchaseUrl if any
            string purchaseUrl;
            (Application.Current as App).TryGetRegistryKey(Settings.Default.RegistryKey, "PurchaseUrl", out purchaseUrl);
            // When no URL was read, the browser step is skipped and the dialog still opens.
            if (!string.IsNullOrEmpty(purchaseUrl))
            {
                Process.Start(new ProcessStartInfo(purchaseUrl));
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

            if (eSerialForm.OnAppInit(false, false))
            {
                AppEnvironment.Current.IsTrial = eSerialForm.IsTrial;
                AppEnvironment.Current.IsPro = (eSerialForm.Custom & 0x1u) != 0;
                // Without a trial, personal photos are allowed. In trial they are allowed only
                // while bit 0x10000 of Custom is clear. For example, Custom = 0x10001 in trial
                // gives IsPro true but AllowPersonalPhotos false.
                AppEnvironment.Current.AllowPersonalPhotos = !eSerialForm.IsTrial || ((eSerialForm.Custom & 0x10000u) == 0);
            }
        }
    }
}
