/*
 * Keeps start-up facts (the files to read and write, the caller, whether started as a plug-in) in
 * static properties, and the licence flags as instance properties on the shared Current object.
 * Views bind to Current, so only the instance properties raise PropertyChanged. All folder paths
 * are worked out on each read: the sample and bundled-preset folders from the exe's folder, and
 * the user's presets from the ApplicationData folder plus the ApplicationName setting.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace NGPR
{
    /// <summary>
    /// What the start found out (command line, plug-in mode, folders) and the licence state, which
    /// views bind to through Current.
    /// </summary>
    public sealed class AppEnvironment : INotifyPropertyChanged
    {
        /// <summary>
        /// Worked out once, when the type is first used, from the location of the assembly that
        /// holds this class.
        /// </summary>
        private static readonly string ExeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static readonly AppEnvironment Current = new AppEnvironment();

        /// <summary>
        /// The static properties are plain auto-properties, so changing them notifies no binding.
        /// </summary>
        public static string InputFilename { get; set; }
        public static string OutputFilename { get; set; }
        public static string CallerName { get; set; }
        public static bool IsCalledFromPS { get; set; }

        /// <summary>The sample photos beside the exe.</summary>
        public static string SamplePhotosPath => Path.Combine(ExeDirectory, "SampleImages");

        /// <summary>The read-only presets installed beside the exe.</summary>
        public static string AppPresetsPath => Path.Combine(ExeDirectory, "Presets");

        /// <summary>The user's own presets.</summary>
        public static string PresetsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Properties.Settings.Default.ApplicationName, "Presets");

        /// <summary>
        /// Starts true, so the app counts as a trial until something sets it false.
        /// </summary>
        private bool _isTrial = true;
        private bool _isPro;
        private bool _allowPersonalPhotos;

        public bool IsTrial
        {
            get { return _isTrial; }
            set { Set(ref _isTrial, value, "IsTrial"); }
        }

        public bool IsPro
        {
            get { return _isPro; }
            set { Set(ref _isPro, value, "IsPro"); }
        }

        public bool AllowPersonalPhotos
        {
            get { return _allowPersonalPhotos; }
            set { Set(ref _allowPersonalPhotos, value, "AllowPersonalPhotos"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes. The name passed in must match
        /// the property's name for bindings to update.
        /// </summary>
        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field == value) return;
            field = value;
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
