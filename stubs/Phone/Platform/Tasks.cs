// Stand-in for the phone's choosers and launchers (Microsoft.Phone.Tasks): the host answers them
// (see Host.cs). The photo chooser asks it for a file and reports that file's content; the browser
// and store tasks tell it what they would open.
using System;
using System.IO;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : System.EventArgs
    {
        public TaskResult TaskResult { get; set; }

        public System.Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }

        public string OriginalFileName { get; set; }
    }

    /// <summary>
    /// Lets the user pick a photo: Completed gets its content and name, or Cancel.
    /// </summary>
    public class PhotoChooserTask
    {
        public event EventHandler<PhotoResult> Completed;

        /// <summary>
        /// Asks the host for a file; Completed is raised on the next turn of the UI thread, as
        /// the phone raises it when the app comes back. Without a host, the user cancels.
        /// </summary>
        public void Show()
        {
            var host = PhoneHost.Host;
            string path = host == null ? null : host.ChoosePhoto();
            var result = new PhotoResult { TaskResult = TaskResult.Cancel };
            if (path != null)
            {
                try
                {
                    result.ChosenPhoto = new MemoryStream(File.ReadAllBytes(path), false);
                    result.OriginalFileName = Path.GetFullPath(path);
                    result.TaskResult = TaskResult.OK;
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
            }
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(() =>
            {
                var handler = Completed;
                if (handler != null)
                    handler(this, result);
            });
        }
    }

    /// <summary>
    /// Opens a web page in the phone's browser, outside the app.
    /// </summary>
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            if (Uri == null)
                throw new InvalidOperationException("WebBrowserTask needs a Uri.");
            var host = PhoneHost.Host;
            if (host != null)
                host.OpenWebBrowser(Uri);
        }
    }

    /// <summary>
    /// Opens the store's page of this app, where the user can buy it.
    /// </summary>
    public class MarketplaceDetailTask
    {
        public void Show()
        {
            var host = PhoneHost.Host;
            if (host != null)
                host.OpenMarketplace("detail");
        }
    }

    /// <summary>
    /// Opens the store's page where the user rates and reviews this app.
    /// </summary>
    public class MarketplaceReviewTask
    {
        public void Show()
        {
            var host = PhoneHost.Host;
            if (host != null)
                host.OpenMarketplace("review");
        }
    }
}
