/*
 * Returns the same SkyDriveFormTemplate application resource for both file and directory forms,
 * ignoring path and isNew. All other templates fall back to VisualsManager.
 */
using System.Windows;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    public class SkyDriveVisualsManager : VisualsManager
    {
        public override DataTemplate GetFileFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["SkyDriveFormTemplate"] as DataTemplate;
        }

        public override DataTemplate GetDirectoryFormTemplate(string path, bool isNew)
        {
            return Application.Current.Resources["SkyDriveFormTemplate"] as DataTemplate;
        }
    }
}
