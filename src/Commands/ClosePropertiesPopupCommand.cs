/*
 * Closes the Popup passed as the parameter; any other parameter is ignored.
 */
using System.Windows.Controls.Primitives;

namespace NGPR.Commands
{
    public class ClosePropertiesPopupCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            var p = parameter as Popup;
            if (p == null) return;

            p.IsOpen = false;
        }
    }
}
