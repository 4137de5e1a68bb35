using System;
using System.IO;
using System.Reflection;

namespace NGPR.Commands
{
    public class GoToResizePageFromSampleImageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            MainWindow.ResizePage = new Pages.ResizePage();

            string directoryName = Path.GetDirectoryName(Path.Combine(Assembly.GetExecutingAssembly().Location));
            string filename = String.Format(@"{0}\SampleImages\sample{1}.jpg", directoryName, parameter);
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }

            MainWindow.ResizePage.SetPhotos(new[] { new Photo { Filename = filename } });
            MainZone.Child = MainWindow.ResizePage;
        }
    }

}
