/*
 * Saves the filter tile's image straight to AppEnvironment.OutputFilename, with no save dialog. It
 * picks a JPEG encoder for .jpg, .jpeg or .jpe names and TIFF for all others. In trial mode the
 * same activation and serial prompts as in SaveCommand come first, and each of their continue
 * callbacks calls the inherited ContinueSave. A missing tile or an empty output name ends the
 * command with nothing done.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using NGPR.Controls;
using NGPR.Helpers;
using System.Text.RegularExpressions;

namespace NGPR.Commands
{
    public class SaveAndReturnToCommand : SaveCommand
    {
        protected override void OnExecute(object parameter)
        {
            var filterTile = parameter as FilterTile;
            if (filterTile == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(AppEnvironment.OutputFilename))
            {
                return;
            }

            string filename = AppEnvironment.OutputFilename;

            BitmapEncoder encoder = new TiffBitmapEncoder();
            // The matching ignores case and looks only at the end of the name. For example,
            // photo.JPEG gives JPEG and photo.png falls to TIFF. This JPEG encoder keeps its
            // default quality, unlike CreateEncoder's 100.
            var jpgRegex = new Regex(@"([^\s]+(\.(?i)(jpg|jpeg|jpe))$)");
            var tifRegex = new Regex(@"([^\s]+(\.(?i)(tif|tiff))$)");
            if (tifRegex.IsMatch(filename)) {
                encoder = new TiffBitmapEncoder();
            }
            else if (jpgRegex.IsMatch(filename))
            {
                encoder = new JpegBitmapEncoder();
            }
            else
            {
                encoder = new TiffBitmapEncoder();
            }
            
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
                    NoText = Properties.Resources.SaveWithWatermark
                };

                dockedPage.ModalLayerContent = activationControl;
            }
            else
            {
                ContinueSave(filterTile, filename, encoder);
            }

        }
    }
}
