/*
 * Replaces the main zone's content with a new image selection page.
 */
using NGPR.Pages;

namespace NGPR.Commands
{
    public class GoToSelectImagePageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            MainZone.Child = new SelectImagePage();
        }
    }
}
