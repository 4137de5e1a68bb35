/*
 * Starts the application: reads command-line options into AppEnvironment, keeps one running
 * instance per Windows user, sets the UI culture and shows the main window. Once the window has
 * loaded, a one-shot timer runs the serial check. Only if that check passes does the app hook the
 * window's messages, open the resize page for a given input file or else the image-selection page,
 * and start automatic live update. A later launch signals a named event instead of starting, which
 * brings the existing window forward. Failing the serial check, or lacking the live-update client
 * DLL, shuts the app down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Avanquest.Tools;
using Microsoft.Win32;

using AppProperties = NGPR.Properties.Settings;

namespace NGPR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Created in timer_Tick once the main window exists, and used there to attach the message
        /// hook.
        /// </summary>
        private WindowInteropHelper _helper;

        /// <summary>
        /// Created in timer_Tick only when the serial check passes and the update DLL is present;
        /// the message hook calls into it.
        /// </summary>
        public static LiveUpdateEx LiveUpdate { get; set; }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            var args = e.Args;

            var inputFilename = string.Empty;
            var outputFilename = string.Empty;
            var isCalledFromPS = false;

            var callerName = string.Empty;

            // Use a standard loop to have access to the next argument
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // -caller marks a launch from another program even when no name follows it; any
                // flag at the end of the list with no value after it is skipped.
                if (arg == "-caller")
                {
                    isCalledFromPS = true;
                    if ((i + 1) < args.Length)
                    {
                        i++;
                        callerName = args[i];
                    }
                    continue;
                }

                if (arg == "-i")
                {
                    if ((i + 1) < args.Length)
                    {
                        i++;
                        inputFilename = args[i];
                    }
                    continue;
                }

                if (arg == "-o")
                {
                    if ((i + 1) < args.Length)
                    {
                        i++;
                        outputFilename = args[i];
                    }
                    continue;
                }


                // Any argument that is not a recognised flag becomes the input file, so whichever
                // of these and -i comes last wins.
                inputFilename = arg;
            }

            if (!string.IsNullOrEmpty(inputFilename))
            {
                // The input name is kept only when the file exists; otherwise nothing from the
                // command line is stored, including the caller and output names.
                if (File.Exists(inputFilename))
                {
                    AppEnvironment.InputFilename = inputFilename;

                    if (isCalledFromPS)
                    {

                        // Both names must end in tif, tiff, jpg, jpeg or jpe, in any case,
                        // preceded by at least one non-space character; photo.JPG matches,
                        // photo.png does not, and neither does an empty output name.
                        var re = new Regex(@"([^\s]+(\.(?i)(tif|tiff|jpg|jpeg|jpe))$)");

                        AppEnvironment.IsCalledFromPS = true;
                        AppEnvironment.CallerName = callerName;
                        AppEnvironment.OutputFilename = outputFilename;

                        // A bad format only shows a message: the values are already stored and
                        // startup carries on.
                        if (!re.IsMatch(inputFilename) || !re.IsMatch(outputFilename))
                        {
                            MessageBox.Show(NGPR.Properties.Resources.BadFormat);
                        }
                    }
                }
            }

            var windowIdentity = WindowsIdentity.GetCurrent();
            var currentSID = windowIdentity != null ? windowIdentity.User.ToString() : string.Empty;
            // The event name joins a fixed prefix with the current user's SID, so the
            // single-instance check is per user and two users can each run one copy.
            var eventName = string.Format("{0}{1}", "E42EE5ED-3E5B-4E6F-9776-56261E2EAD24", currentSID);
            // When the event exists, this process signals it and exits with code 0 before creating
            // any window; any exception, such as the event not existing, falls into the catch,
            // which makes this process the owner.
            try
            {
                // If an old process is opened - detect it here and call it
                using (var ewh = EventWaitHandle.OpenExisting(eventName))
                {
                    ewh.Set();
                }
                // Close this new process
                Environment.Exit(0);
            }
            catch
            {
                // Wait for other instance of the app trying to start up
                using (var ewh = new EventWaitHandle(false, EventResetMode.AutoReset, eventName))
                {
                    // The wait has an infinite timeout and is not executeOnlyOnce, so each Set by
                    // a later launch calls OtherInstanceAttemptedToStart again on a pool thread.
                    ThreadPool.RegisterWaitForSingleObject(ewh, OtherInstanceAttemptedToStart, null, Timeout.Infinite, false);
                }
            }

            // Set the language of the app
            var culture = AppProperties.Default.CurrentUICulture;
            // The culture name comes from settings; passing true lets the user's own overrides
            // apply for that culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture, true);

            var w = new MainWindow();
            w.Show();
            // The rest of startup waits for Loaded, which goes through the short timer in
            // mainWindow_Loaded.
            w.Loaded += mainWindow_Loaded;
        }

        /// <summary>
        /// Shows the serial dialog owned by and centred on the main window, copies licence flags
        /// from it into AppEnvironment.Current, and returns the result of OnAppInit. Bit 0x1 of
        /// Custom gives IsPro; personal photos are blocked only for a trial whose Custom has bit
        /// 0x10000 set. For example, a trial with Custom 0x10001 is Pro but cannot use personal
        /// photos, while a non-trial always can.
        /// </summary>
        internal bool CheckSerial()
        {
            var window = Current.MainWindow;
            var handle = new WindowInteropHelper(window).Handle;
            var dlg = new Controls.EnterSerialDialog(
                AppProperties.Default.ApplicationName,
                AppProperties.Default.RegistryKey,
                AppProperties.Default.SerialID, handle)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Current.MainWindow
            };
            var rc = dlg.OnAppInit(true, false);
            AppEnvironment.Current.IsTrial = dlg.IsTrial;
            AppEnvironment.Current.IsPro = ((dlg.Custom & 0x1u) != 0);
            AppEnvironment.Current.AllowPersonalPhotos = !dlg.IsTrial || ((dlg.Custom & 0x10000u) == 0);

            return rc;
        }

        void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A 10 ms timer defers the serial check and navigation until after the Loaded pass;
            // timer_Tick detaches and stops it so it fires only once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.01) };
            timer.Tick += timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Reads a value from a subkey of HKLM opened read-only. Returns false with value null when
        /// the key or the value is missing; a present value must be a string for the cast to
        /// succeed.
        /// </summary>
        public bool TryGetRegistryKey(string key, string keyName, out string value)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(key, false))
            if (registryKey != null)
            {
                var objectValue = registryKey.GetValue(keyName);
                if (objectValue != null)
                {
                    value = (string)objectValue;
                    return true;
                }
            }
            value = null;
            return false;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer)sender;
            // Unsubscribing and stopping first makes this a one-shot handler; otherwise the timer
            // would keep ticking every 10 ms.
            timer.Tick -= timer_Tick;
            timer.Stop();

            _helper = new WindowInteropHelper(Current.MainWindow);
            var handle = _helper.Handle;
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The DLL is looked for beside the executing assembly, but its absence is acted on
            // only after the serial check.
            var liveUpdateFoundeFlag = File.Exists(Path.Combine(path, "LiveUpdateClientToolsu.dll"));
            var serialCheckPassed = CheckSerial();

            if (serialCheckPassed)
            {
                // The hook is attached only after a passed check, so its messages are never
                // handled in a run that failed the check.
                HwndSource.FromHwnd(_helper.Handle).AddHook(HwndSourceHookHandler);

                if (AppEnvironment.InputFilename != null)
                {
                    var command = Current.FindResource("GoToResizePageCommand") as Commands.GoToResizePageCommand;
                    if (command != null)
                    {
                        // A file given on the command line goes straight to the resize page as a
                        // one-photo array.
                        Photo[] photos = { new Photo { Filename = AppEnvironment.InputFilename } };
                        command.Execute(photos);
                    }
                }
                else
                {
                    var command = Current.FindResource("GoToSelectImagePageCommand") as Commands.GoToSelectImagePageCommand;
                    if (command != null)
                    {
                        command.Execute(null);
                    }
                }

                // Without the DLL the app shuts down after the page has already been opened; with
                // it, an automatic update check starts, given the main window handle.
                if (!liveUpdateFoundeFlag)
                {
                    MessageBox.Show("LiveUpdateClientToolsu.dll not found!");
                    Shutdown();
                }
                else
                {
                    LiveUpdate = new LiveUpdateEx(AppProperties.Default.RegistryKey, handle);
                    LiveUpdate.OnLiveUpdateAuto();
                }
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Forwards the two live-update messages to LiveUpdate, and for message 16 shuts down when
        /// either parameter equals 1. It never sets handled, so WPF still processes each message.
        /// </summary>
        private IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == LiveUpdateEx.wm_LiveUpdateInstall)
            {
                LiveUpdate.OnLiveUpdateInstall();
            }
            else if (msg == LiveUpdateEx.wm_LUFullSilentFinish)
            {
                LiveUpdate.OnLUFullSilentFinish(wParam, lParam);
            }
            else if (msg == 16)
            {
                if ((int)lParam == 1 || (int)wParam == 1)
                {
                    Shutdown();
                }
            }
            return IntPtr.Zero;
        }

        private static void OtherInstanceAttemptedToStart(object state, bool timedOut)
        {
            // Called on a thread-pool thread, so the window work is queued onto the UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A minimised window is restored before activation; any failure, for example
                // before a main window exists, is ignored.
                try
                {
                    if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    {
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                    }
                    Application.Current.MainWindow.Activate();
                }
                catch
                {
                }
            }));
        }
    }
}
