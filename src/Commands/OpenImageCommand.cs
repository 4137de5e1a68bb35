/*
 * Puts a licence prompt in front of the image selection in trial mode; outside trial mode it runs
 * the base SelectImageCommand at once. In trial, an activation control fills the main window's
 * modal layer, and choosing to activate swaps it for a serial-number control. All cancel and
 * activated callbacks wired here end in the base run with the same parameter. Only a successful
 * serial entry clears IsTrial before that run.
 */
using System.Windows;
using NGPR.Controls;

namespace NGPR.Commands
{
    public class OpenImageCommand : SelectImageCommand
    {
        protected override void OnExecute(object parameter)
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
                                                                                                                                         // Clearing IsTrial first matters because
                                                                                                                                         // SelectImageCommand limits users to sample photos
                                                                                                                                         // only while IsTrial is true and personal photos are
                                                                                                                                         // not allowed.
                                                                                                                                         base.OnExecute(parameter);
                                                                                                                                     },
                                                                                                             CancelCallback = delegate
                                                                                                                                  {
                                                                                                                                      // Cancelling serial entry still continues with the
                                                                                                                                      // selection, with IsTrial unchanged.
                                                                                                                                      base.OnExecute(parameter);
                                                                                                                                  }
                                                                                                         };

                                                                           dockedPage_.ModalLayerContent = serialNumberControl;
                                                                       },
                                                CancelCallback = delegate
                                                                     {
                                                                         // Declining activation still runs the selection
                                                                         // under the current trial restrictions.
                                                                         base.OnExecute(parameter);
                                                                     }
                                            };

                dockedPage.ModalLayerContent = activationControl;
            }
            else
            {
                base.OnExecute(parameter);
            }
        }
    }
}
