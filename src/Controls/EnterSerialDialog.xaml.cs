using System;
using System.Windows;
using System.Windows.Interop;
using Avanquest.Tools;
using Microsoft.Win32;

namespace NGPR.Controls
{
    /// <summary>
    /// The licence check: a serial kept under HKEY_CURRENT_USER\registryKey ("Serial") or one
    /// entered here, checked by SerialCheck; at start, the trial may be chosen instead.
    /// </summary>
    public partial class EnterSerialDialog : Window
    {
        private const string SerialValueName = "Serial";
        private readonly string _registryKey;
        private readonly string _serialId;

        public EnterSerialDialog(string applicationName, string registryKey, string serialId, IntPtr ownerHandle)
        {
            InitializeComponent();
            Title = applicationName;
            _registryKey = registryKey;
            _serialId = serialId;
            IsTrial = true;
            new WindowInteropHelper(this).Owner = ownerHandle;
        }

        public bool IsTrial { get; private set; }

        /// <summary>
        /// The licence flags of the accepted serial: 0x1 Pro, 0x10000 trial without personal photos.
        /// </summary>
        public uint Custom { get; private set; }

        /// <summary>
        /// At start, a kept serial that passes returns true at once; otherwise the dialog asks for a
        /// serial, or (at start only) the trial. False: quit at start, nothing accepted otherwise.
        /// </summary>
        public bool OnAppInit(bool isStartup, bool isUpgrade)
        {
            if (isStartup)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(_registryKey))
                {
                    if (key != null && Accept(key.GetValue(SerialValueName) as string))
                    {
                        // A window never shown still keeps the application running until closed.
                        Close();
                        return true;
                    }
                }
                CancelButton.Content = Properties.Resources.Quit;
            }
            else
            {
                TrialButton.Visibility = Visibility.Collapsed;
            }
            if (isUpgrade)
            {
                PromptText.Text = Properties.Resources.EnterSerialUpgrade;
            }
            return ShowDialog() == true;
        }

        internal static void StoreSerial(string registryKey, string serial)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(registryKey))
            {
                key.SetValue(SerialValueName, serial);
            }
        }

        private bool Accept(string serial)
        {
            uint custom;
            if (string.IsNullOrEmpty(serial) || !SerialCheck.IsValid(_serialId, serial, out custom))
            {
                return false;
            }
            IsTrial = false;
            Custom = custom;
            return true;
        }

        void Activate_Click(object sender, RoutedEventArgs e)
        {
            var serial = SerialBox.Text.Trim();
            if (serial.Length == 0)
            {
                MessageText.Text = Properties.Resources.SerialEmpty;
            }
            else if (!Accept(serial))
            {
                MessageText.Text = Properties.Resources.SerialRefused;
            }
            else
            {
                StoreSerial(_registryKey, serial);
                DialogResult = true;
            }
        }

        void Trial_Click(object sender, RoutedEventArgs e)
        {
            IsTrial = true;
            Custom = 0;
            DialogResult = true;
        }
    }
}
