/*
 * Replaces the resize page with a new one on each run and loads one sample photo whose name is
 * built from the parameter. For example, a parameter of 3 gives sample3.jpg inside the sample
 * photos folder.
 */
using System;
using System.IO;

namespace NGPR.Commands
{
    public class GoToResizePageFromSampleImageCommand : BaseCommand
    {
        protected override void OnExecute(object parameter)
        {
            MainWindow.ResizePage = new Pages.ResizePage();

            string filename = Path.Combine(AppEnvironment.SamplePhotosPath, String.Format("sample{0}.jpg", parameter));
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }

            MainWindow.ResizePage.SetPhotos(new[] { new Photo { Filename = filename } });
            MainZone.Child = MainWindow.ResizePage;
        }
    }

}
