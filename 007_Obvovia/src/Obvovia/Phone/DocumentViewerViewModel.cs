/*
 * Drives a document viewer screen through three mutually exclusive states: loading, showing the
 * document, and download failed. LoadDocument resets to loading, asks the shared file system to
 * download DocumentPath, and in the callback switches to the viewer or the error state.
 * DocumentPath must be set before LoadDocument runs, and DownloadCommand calls LoadDocument again,
 * so retrying repeats the whole cycle.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Resources = Obvovia.Phone.UI.Resources;
using FileExplorerResources = Obvovia.Phone.FileExplorer.Resources;

namespace Obvovia.Phone
{
    public class DocumentViewerViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on first read of Instance; the public constructor still allows other,
        /// independent instances.
        /// </summary>
        private static DocumentViewerViewModel _instance;

        /// <summary>
        /// Starts in the loading state, so the progress bar shows before any download begins.
        /// </summary>
        public DocumentViewerViewModel(){
            ProgressBarVisibility = Visibility.Visible;
            ViewerVisibility = Visibility.Collapsed;
            DownloadErrorVisibility = Visibility.Collapsed;
            DownloadCommand = new DelegateCommand(o => LoadDocument());
        }

        public static DocumentViewerViewModel Instance
        {
            get { return _instance ?? (_instance = new DocumentViewerViewModel()); }
        }

        public string ApplicationName
        {
            get { return Resources.ApplicationResources.ApplicationName; }
        }

        /// <summary>
        /// These are plain auto-properties that raise no notification, so every state change below
        /// raises PropertyChanged by hand after setting them.
        /// </summary>
        public Visibility ProgressBarVisibility { get; set; }
        public Visibility ViewerVisibility { get; set; }
        public Visibility DownloadErrorVisibility { get; set; }

        public ICommand DownloadCommand { get; set; }
        
        public string DownloadingText { get { return FileExplorerResources.GlobalResources.DownloadingFileMessage; } }
        public string DownloadErrorMessage { get { return FileExplorerResources.GlobalResources.DownloadFileError; } }
        public string RetryMessage { get { return Resources.ApplicationResources.RetryMessage; } }

        public string DocumentPath { get; set; }
        public string ContentType { get; set; }
        public Stream Document { get; private set; }

        public void LoadDocument()
        {
            ProgressBarVisibility = Visibility.Visible;
            ViewerVisibility = Visibility.Collapsed;
            DownloadErrorVisibility = Visibility.Collapsed;
            // Dropping the old stream means a reload never briefly shows the previous document
            // next to the progress bar.
            Document = null;

            RaisePropertyChanged("ViewerVisibility");
            RaisePropertyChanged("ProgressBarVisibility");
            RaisePropertyChanged("DownloadErrorVisibility");
            RaisePropertyChanged("Document");

            // The progress callback ignores the percentage, so the bar only signals that work is
            // going on. Everything after the call runs in the completion callback.
            MainViewModel.Instance.GlobalManager.FileSystem.DownloadFile(
                DocumentPath, percentage => { },
                r =>
                {
                    // A null Error is taken as success, and r.Result is used as the document
                    // stream without further checks.
                    if (r.Error == null)
                    {
                        Document = r.Result;
                        ProgressBarVisibility = Visibility.Collapsed;
                        ViewerVisibility = Visibility.Visible;
                        DownloadErrorVisibility = Visibility.Collapsed;
                        RaisePropertyChanged("Document");
                        RaisePropertyChanged("ProgressBarVisibility");
                        RaisePropertyChanged("ViewerVisibility");
                        RaisePropertyChanged("DownloadErrorVisibility");
                    }
                    else
                    {
                        // On failure Document keeps the null set at the start, so the viewer has
                        // nothing stale to show.
                        ProgressBarVisibility = Visibility.Collapsed;
                        ViewerVisibility = Visibility.Collapsed;
                        DownloadErrorVisibility = Visibility.Visible;
                        RaisePropertyChanged("ProgressBarVisibility");
                        RaisePropertyChanged("ViewerVisibility");
                        RaisePropertyChanged("DownloadErrorVisibility");
                    }
                });
        }
    }
}
