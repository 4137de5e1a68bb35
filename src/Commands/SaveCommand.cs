/*
 * Exports the selected filter tile's image. A save dialog picks the file and format, trial users
 * pass through an activation prompt, and the image is then resized on a background task and
 * encoded to the file. OnExecute reaches DoSave either directly or through a JPEG quality control
 * for the first dialog filter. DoSave leads to ContinueSave, which shows a cancellable progress
 * overlay and clears it when the task ends. The chosen export folder is stored in settings for the
 * next run.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using NGPR.Controls;
using NGPR.Helpers;
using NGPR.Properties;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;

namespace NGPR.Commands
{
    public class SaveCommand : BaseCommand
    {
        /// <summary>
        /// Maps the dialog's one-based FilterIndex to an encoder: 2 gives PNG, 3 TIFF, 4 BMP, and
        /// any other value a full-quality JPEG. The index refers to the entries of
        /// Resources.SaveFilters, so reordering those changes which encoder is chosen.
        /// </summary>
        protected static BitmapEncoder CreateEncoder( int filterIndex)
        {
            switch (filterIndex)
            {
                case 2:
                    return new PngBitmapEncoder();
                case 3:
                    return new TiffBitmapEncoder();
                case 4:
                    return new BmpBitmapEncoder();
                default:  // Jpeg (also default in OpenFileDialog called in MRU mode)
                    return new JpegBitmapEncoder {QualityLevel = 100};
            }
        }

        protected override void OnExecute(object parameter)
        {
            var filterTile = parameter as FilterTile;
            if (filterTile == null)
            {
                return;
            }

            string exportDirectory = Settings.Default.ExportDirectory;
            // An unset or deleted export folder falls back to My Pictures.
            if (String.IsNullOrEmpty(exportDirectory) || !Directory.Exists(exportDirectory))
            {
                exportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            var dlg = new SaveFileDialog
                          {
                              DefaultExt = ".jpg",
                              Filter = Resources.SaveFilters,
                              InitialDirectory = exportDirectory
                          };

            // Set the suggested filename
            if ((MainWindow.ResizePage != null) && (MainWindow.ResizePage.Photos != null))
            {
                // The suggested name is the current photo's base name plus SaveAsExtension.
                // DefaultExt .jpg is appended when the user types a name without an extension.
                var photo = (Photo) MainWindow.ResizePage.Photos.CurrentItem;
                dlg.FileName = Path.GetFileNameWithoutExtension(photo.Filename) + Resources.SaveAsExtension;
            }

            // Display and go
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            // Memorize the current folder
            Settings.Default.ExportDirectory = Path.GetDirectoryName(dlg.FileName);
            Settings.Default.Save();

            // Create the encoder matching the suggested filename
            string filename = dlg.FileName;
            // Filter 1 asks for a JPEG quality first, and the save happens only when the
            // JpegSettingsControl calls SaveCallback with that level. OnExecute therefore returns
            // before anything is written.
            switch (dlg.FilterIndex)
            {
                // JPEG
                case 1:
                    var dockedPage = (MainWindow)Application.Current.MainWindow;
                    var jpegSettingsControl = new JpegSettingsControl
                    {
                        SaveCallback = delegate(int quality)
                        {
                            DoSave(filterTile, filename, new JpegBitmapEncoder { QualityLevel = quality });
                        }
                    };

                    dockedPage.ModalLayerContent = jpegSettingsControl;
                    break;
                default:
                    DoSave(filterTile, filename, CreateEncoder(dlg.FilterIndex));
                    break;
            }
        }

        /// <summary>
        /// Puts the licence prompt in front of ContinueSave for trial users. Serial success, serial
        /// cancel and declining activation each still save, and only success clears IsTrial first.
        /// Licensed users save at once.
        /// </summary>
        protected static void DoSave(FilterTile filterTile, string filename, BitmapEncoder encoder)
        {
            if (AppEnvironment.Current.IsTrial)
            {
                var dockedPage = (MainWindow)Application.Current.MainWindow;
                var activationControl = new ActivationControl
                {
                    ActivateCallback = delegate
                    {
                        var dockedPage_ = (MainWindow)Application.Current.MainWindow;
                        var serialNumberControl = new SerialNumberControl
                        {
                            ActivatedCallback = delegate
                            {
                                AppEnvironment.Current.IsTrial = false;
                                ContinueSave(filterTile, filename, encoder);
                            },
                            CancelCallback = delegate
                            {
                                ContinueSave(filterTile, filename, encoder);
                            }
                        };

                        dockedPage_.ModalLayerContent = serialNumberControl;
                    },
                    CancelCallback = delegate
                    {
                        ContinueSave(filterTile, filename, encoder);
                    },
                    NoText = Resources.SaveWithWatermark
                };

                dockedPage.ModalLayerContent = activationControl;
            }
            else
            {
                ContinueSave(filterTile, filename, encoder);
            }
        }


        /// <summary>
        /// LargeResize returns an unstarted task, so t.Start is called only after the continuation
        /// is attached. The continuation runs on the synchronization context current at the call.
        /// That context must be the UI thread, because it clears the modal layer and may show a
        /// message box, and FromCurrentSynchronizationContext throws when no context exists.
        /// </summary>
        protected static void ContinueSave(FilterTile filterTile, string filename, BitmapEncoder encoder)
        {
            BitmapSource bitmapSource = filterTile.BitmapSource;
            // Freezing lets the background resize read the bitmap, because an unfrozen WPF object
            // can only be used on the thread that created it.
            bitmapSource.Freeze();

            var cts = new CancellationTokenSource();
            // The progress control gets the CancellationTokenSource and the reporter gets its
            // token, both from the same cts.
            ProgressReporter pr = new ProgressReporter(cts.Token);
            var progressControl = new ProgressControl
            {
                Cancellation = cts,
                ProgressReporter1 = pr
            };

            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ModalLayerContent = progressControl;

            var t = BitmapSourceHelper.LargeResize(bitmapSource, filterTile.SelectedFilter, filterTile.Scale, filterTile.Dpi, pr);

            // Show save result
            t.ContinueWith(delegate(Task<BitmapSource> task)
            {
                try
                {
                    // A fault is rethrown as its root exception and shown in a message box, unless
                    // the user had cancelled, in which case it is dropped. The finally block
                    // removes the progress overlay in every case.
                    if (task.Exception != null && !cts.IsCancellationRequested)
                        throw task.Exception.GetBaseException();
                    // Only a completed task with a non-null result is written; a cancelled or
                    // faulted task writes nothing.
                    if ((task.Exception == null) && !task.IsCanceled && task.Result != null)
                    {
                        bitmapSource = task.Result;

                        // Create the export file
                        using (FileStream outputFileStream = new FileStream(filename, FileMode.Create))
                        {
                            // A WPF encoder can be saved only once, so each call must be given a
                            // new encoder.
                            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                            encoder.Save(outputFileStream);
                        }

                        // When AppEnvironment.IsCalledFromPS is set, the application shuts down
                        // after a successful write. Otherwise Explorer opens with the new file
                        // selected.
                        if (AppEnvironment.IsCalledFromPS)
                        {
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            // Open in Explorer and select file
                            Process.Start("explorer.exe", "/select, \"" + filename + "\"");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    mainWindow.ModalLayerContent = null;
                }
            },

            // Synchronize on main UI thread
            TaskScheduler.FromCurrentSynchronizationContext());

            t.Start();
        }
    }
}
