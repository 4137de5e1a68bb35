/*
 * Checks the trimmed serial and shows a message in the control when it is empty or refused. An
 * accepted serial is stored, the environment flags are updated, and the modal layer is closed with
 * ActivatedCallback. Cancel closes it with CancelCallback instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Avanquest.Tools;
using NGPR.Properties;

namespace NGPR.Controls
{
    /// <summary>
    /// Asks for a serial in the modal layer; an accepted one activates the program.
    /// </summary>
    public partial class SerialNumberControl : UserControl
    {
        public SerialNumberControl()
        {
            InitializeComponent();
        }

        public Action ActivatedCallback { get; set; }
        public Action CancelCallback { get; set; }

        void Activate_Click(object sender, RoutedEventArgs e)
        {
            var serial = SerialBox.Text.Trim();
            uint custom;
            if (serial.Length == 0)
            {
                MessageText.Text = Properties.Resources.SerialEmpty;
                return;
            }
            // A valid serial also yields a number whose lowest bit decides IsPro.
            if (!SerialCheck.IsValid(Settings.Default.SerialID, serial, out custom))
            {
                MessageText.Text = Properties.Resources.SerialRefused;
                return;
            }
            EnterSerialDialog.StoreSerial(Settings.Default.RegistryKey, serial);
            // The flags are set before CloseModalLayer is handed ActivatedCallback, so they are in
            // place whenever that callback runs.
            AppEnvironment.Current.IsTrial = false;
            AppEnvironment.Current.IsPro = (custom & 0x1u) != 0;
            AppEnvironment.Current.AllowPersonalPhotos = true;
            ActivationControl.CloseModalLayer(ActivatedCallback);
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ActivationControl.CloseModalLayer(CancelCallback);
        }
    }
}
