/*
 * Resizes each photo on the resize page with the selected tile's filter, scale and dpi, and writes
 * each result to its own new file. OnExecute snapshots the photos into _photos and opens a
 * BatchSaveControl, whose SaveCallback is BatchRun. BatchRun reads the format and folder from that
 * control, shows a two-bar progress overlay and processes the files one after another on a
 * background task. ProcessFile loads, resizes and encodes a single file. When the loop completes,
 * Explorer opens with the last file selected.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NGPR.Filters;
using Microsoft.Win32;
using System.Windows;
using NGPR.Controls;
using NGPR.Helpers;
using NGPR.Properties;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace NGPR.Commands
{
    public class StartBatchCommand : BaseCommand
    {
        /// <summary>
        /// Set by OnExecute and read by BatchRun's worker, so it holds the photos from the most
        /// recent execution.
        /// </summary>
        private Photo[] _photos;

        /// <summary>
        /// Builds destPath plus the source base name, SaveAsExtension and fileExtension. While that
        /// file exists, it retries with SaveAsAppend formatted with 1, 2, 3 and so on. If the plain
        /// name and the suffix-1 name already exist, the result uses suffix 2. Numbering restarts
        /// at 1 on each call, and the name is only checked, not reserved.
        /// </summary>
        private string GetSaveAsFileName(string originFilename, string destPath, string fileExtension)
        {
            var name = Path.Combine(destPath, Path.GetFileNameWithoutExtension(originFilename) + Resources.SaveAsExtension + fileExtension);

            // Set the suggested result filename
            int number = 1;
            while (File.Exists(name))
            {
                var suffix = string.Format(Resources.SaveAsAppend, number);
                name = Path.Combine(destPath, Path.GetFileNameWithoutExtension(originFilename) + Resources.SaveAsExtension + suffix + fileExtension);
                number++;
            }
            return name;
        }

        private void BatchRun(BatchSaveControl control)
        {
            var encoderFactory = control.EncoderFactory;
            var fileExtension = control.FileExtension;
            var destPath = control.ExportFolder;

            var cts = new CancellationTokenSource();

            // First use is the file counter
            var pr1 = new ProgressReporter(cts.Token)
            {
                CurrentStepMessage = GetSaveAsFileName(_photos[0].Filename, destPath, fileExtension), UseCurrentProgressForCurrentStepMessage = false
            };

            // Second use is the current file's progress
            var pr2 = new ProgressReporter(cts.Token) { UseCurrentProgressForCurrentStepMessage = true };

            // pr1 counts finished files as a fraction and shows the current output name. pr2 shows
            // the current file's own progress. Both hold the token of the one cts given to the
            // control.
            var progressControl = new ProgressControl
                                      {
                                          Cancellation = cts,
                                          ProgressReporter1 = pr1,
                                          ProgressReporter2 = pr2
                                      };

            MainWindow.ModalLayerContent = progressControl;

            // These are read here on the UI thread, so the worker uses captured values instead of
            // reading the tile.
            var filterTile = MainWindow.ResizePage.SelectedFilterTile;
            var resizeFilter = filterTile.SelectedFilter;
            var scale = filterTile.Scale;
            var dpi = filterTile.Dpi;

            // Do the work
            Action action = delegate
            {
                string lastFilename = destPath;

                foreach (var photo in _photos)
                {
                    string saveAsFileName = GetSaveAsFileName(photo.Filename, destPath, fileExtension);
                    pr1.CurrentStepMessage = saveAsFileName;
                    
                    // pr2 is reset for each file because one reporter serves the whole batch.
                    pr2.SetProgress(0);

                    var t = ProcessFile(photo.Filename, saveAsFileName, resizeFilter, scale, dpi, pr2, encoderFactory);
                    // Blocks the worker until this file is written. A cancel makes Wait throw
                    // OperationCanceledException with the task's own token, so the batch task ends
                    // Canceled and Explorer is not opened. A failed file surfaces as an
                    // AggregateException, which faults the batch. Each finished file adds 1/n to
                    // pr1; four photos give steps of 0.25.
                    t.Wait(pr1.CancellationToken);

                    // Update the count of processed images
                    pr1.AddProgress(1.0 / _photos.Length);

                    lastFilename = saveAsFileName;
                }


                // Open in Explorer and select file
                Process.Start("explorer.exe", "/select, \"" + lastFilename + "\"");
            };


            // The task is created unstarted with pr1's token. Its continuation runs on the UI
            // thread, removes the overlay and shows a message only when the task faulted, not when
            // it was cancelled.
            var task = new Task(action, pr1.CancellationToken);
            task.ContinueWith(delegate
            {
                MainWindow.ModalLayerContent = null;
                if (task.IsFaulted)
                    MessageBox.Show(task.Exception.GetBaseException().Message);
            },
            
            // Use current synchronization context for continuation on UI thread
            TaskScheduler.FromCurrentSynchronizationContext());
            task.Start();
        }

        /// <summary>
        /// Snapshots the page's photos and resolves the export folder, falling back to My Pictures
        /// when it is unset or missing. Nothing is processed until the BatchSaveControl calls
        /// BatchRun.
        /// </summary>
        protected override void OnExecute(object parameter)
        {
            // Get the relevant params
            _photos = MainWindow.ResizePage.PhotoCollection.ToArray();
            string exportDirectory = Settings.Default.ExportDirectory;
            if (String.IsNullOrEmpty(exportDirectory) || !Directory.Exists(exportDirectory))
            {
                exportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            // And run the batch after some cool dialog
            var batchSaveControl = new BatchSaveControl
            {
                ExportFolder = exportDirectory,
                SaveCallback = BatchRun
            };
            MainWindow.ModalLayerContent = batchSaveControl;
        }

        /// <summary>
        /// Loads and freezes the source on the calling worker thread, starts the unstarted resize
        /// task and returns its continuation. That continuation writes the file with a new encoder
        /// from encoderFactory. A fault is rethrown unless cancellation was requested, and a
        /// cancelled or null result writes nothing.
        /// </summary>
        private static Task ProcessFile(string sourceFilename, string destFilename, ResizeFilter resizeFilter, double scale, int dpi, ProgressReporter pr, Func<BitmapEncoder> encoderFactory)
        {
            // Load the image
            var bitmapSource = BitmapSourceHelper.GetBitmapSourceFromFile(sourceFilename);
            bitmapSource.Freeze();

            var t = BitmapSourceHelper.LargeResize(bitmapSource, resizeFilter, scale, dpi, pr);

            t.Start();

            // Save the result; the returned task ends once the file is written
            return t.ContinueWith(delegate(Task<BitmapSource> task)
            {
                if (task.Exception != null && !pr.CancellationToken.IsCancellationRequested)
                    throw task.Exception.GetBaseException();
                if ((task.Exception == null) && !task.IsCanceled && task.Result != null)
                {
                    bitmapSource = task.Result;

                    // Create the export file
                    using (FileStream outputFileStream = new FileStream(destFilename, FileMode.Create))
                    {
                        // A new encoder is made for every file because a WPF encoder can be saved
                        // only once.
                        var encoder = encoderFactory();
                        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                        encoder.Save(outputFileStream);
                    }
                }
            }
            );
        }
    }
}
