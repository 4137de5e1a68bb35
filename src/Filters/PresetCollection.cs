/*
 * Builds the preset list for one filter type from two folders named after that type. Presets in
 * the application folder are added first, marked non-deletable and given a PNG thumbnail when one
 * sits beside them. Presets in the user folder follow and are deletable. Removing an item deletes
 * its file, clearing deletes the whole user folder, and Find resolves names from the end of the
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Avanquest.Tools;

namespace NGPR.Filters
{
    public sealed class PresetCollection : ObservableCollection<Preset>
    {
        internal readonly String RootPath;
        internal readonly String AppRootPath;

        public PresetCollection(Type filterType)
        {
            // Both folders use the filter type's name, so each filter type gets its own set of
            // presets.
            AppRootPath = Path.Combine(AppEnvironment.AppPresetsPath, filterType.Name);
            RootPath = Path.Combine(AppEnvironment.PresetsPath, filterType.Name);

            var appFolder = new DirectoryInfo(AppRootPath);

            // Load system presets (a missing folder is caught below, and the user's presets still load)
            try
            {
                foreach (FileInfo file in appFolder.GetFiles("*.preset"))
                {
                    var preset = new Preset(this)
                    {
                        Name = Path.GetFileNameWithoutExtension(file.Name)
                    };
                    // Only the header is read here; property values are read later, when Load is
                    // called with a filter.
                    preset.LoadDescription();
                    preset.IsDeletable = false;
                    // A thumbnail shares the preset's name with a .png extension, for example
                    // "Soft.preset" beside "Soft.png".
                    String thumbFilename = file.FullName.Replace(".preset", ".png");
                    if (File.Exists(thumbFilename))
                    {
                        preset.Icon = new Image
                        {
                            Margin = new System.Windows.Thickness(5),
                            Source = new BitmapImage(new Uri(thumbFilename))
                        };
                    }
                    Items.Add(preset);
                }
            }
            catch (DirectoryNotFoundException)
            {
            }

            var userFolder = new DirectoryInfo(RootPath);
            // Without a user folder the list holds only the application presets.
            if (!userFolder.Exists)
            {
                return;
            }

            try
            {
                foreach (FileInfo file in userFolder.GetFiles("*.preset"))
                {
                    var preset = new Preset(this)
                    {
                        Name = Path.GetFileNameWithoutExtension(file.Name)
                    };
                    preset.IsDeletable = true;
                    preset.LoadDescription();
                    Items.Add(preset);
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        protected override void ClearItems()
        {
            try
            {
                // Clearing removes the user folder recursively with every file in it, while the
                // application presets are only dropped from the list.
                Directory.Delete(RootPath, true);
            }
            catch (DirectoryNotFoundException)
            {
            }
            base.ClearItems();
        }

        public Preset Find(String name)
        {
            // Searching from the end means a user preset wins over an application preset with the
            // same name, because user presets are added later; the comparison ignores case.
            for (int i = Count - 1; i > -1; i--)
            {
                if (String.Equals(this[i].Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return this[i];
                }
            }
            return null;
        }

        protected override void RemoveItem(Int32 index)
        {
            Preset item = this[index];
            try
            {
                // Filename follows IsDeletable, so for a non-deletable preset this targets its
                // file in the application folder.
                File.Delete(item.Filename);
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            base.RemoveItem(index);
        }
    }
}
