/*
 * Picks images and shows them on the resize page. Only the newly chosen files are passed on, not
 * the photos already loaded. Trial users without personal-photo rights get the sample photos.
 * Everyone else, and a trial whose sample folder has no .jpg files, gets an open-file dialog that
 * starts in the last used folder or in My Pictures. OpenImageCommand calls this after its licence
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using NGPR.Properties;

namespace NGPR.Commands
{
    public class SelectImageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            // Only a string that bool.Parse reads as true enables multi-select; a non-string
            // parameter means single selection, and other strings make Parse throw.
            var multiselect = (parameter is string && bool.Parse((string)parameter));
            var filenames = new List<string>();

            if (AppEnvironment.Current.IsTrial && !AppEnvironment.Current.AllowPersonalPhotos)
            {
                var di = new DirectoryInfo(AppEnvironment.SamplePhotosPath);
                if (!di.Exists)
                {
                    // A missing sample folder ends the command silently, without falling back to
                    // the dialog.
                    return;
                }

                try
                {
                    // Single selection takes the first file in reversed order. If GetFiles lists
                    // sample1.jpg, sample2.jpg, sample3.jpg, the result is sample3.jpg.
                    foreach (var file in di.GetFiles("*.jpg").Reverse())
                    {
                        filenames.Add(file.FullName);
                        if (!multiselect) break;
                    }
                }
                catch (DirectoryNotFoundException)
                {
                    // Fall back to the selection dialog
                }
            }

            if (filenames.Count == 0)
            {
                // Initial / Last used folder, default to MyPictures folder
                var dir = Settings.Default.InitialDirectory;
                if (String.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                {
                    dir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }

                // Otherwise open selection dialog
                var dlg = new OpenFileDialog
                              {
                                  Multiselect = multiselect,
                                  CheckFileExists = true,
                                  InitialDirectory = dir,
                                  Filter = Resources.LoadFilters
                              };

                // Cancelling leaves both the stored folder and the resize page unchanged.
                if (dlg.ShowDialog() != true)
                {
                    return;
                }

                // Memorize the current folder
                Settings.Default.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
                Settings.Default.Save();

                foreach (var s in dlg.FileNames)
                {
                    filenames.Add(s);
                }
            }


            // Go to Resize page
            var goToResizePageCommand = Application.Current.FindResource("GoToResizePageCommand") as GoToResizePageCommand;
            if (goToResizePageCommand == null)
            {
                return;
            }

            // Close the Filter menu
            if (MainWindow.ResizePage != null)
            {
                MainWindow.ResizePage.CloseSubMenus();
            }

            // Each path becomes a new Photo that carries only its filename.
            var photos = filenames.Select(filename => new Photo { Filename = filename }).ToArray();
            goToResizePageCommand.Execute(photos);
        }
    }
}
