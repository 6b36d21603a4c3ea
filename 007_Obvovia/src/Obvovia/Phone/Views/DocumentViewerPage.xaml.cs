/*
 * Shows the shared document view model's current document as text on this page. The constructor
 * gives the singleton view model a dispatcher tied to this page and binds to it. While loaded, the
 * page listens for "Document" changes and redraws on the UI thread. UpdateDocument puts plain-text
 * content into the viewer and shows an error message if reading fails.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone.Views
{
    public partial class DocumentViewerPage
    {
        public DocumentViewerPage()
        {
            InitializeComponent();

            // Each new page instance replaces this context on the shared view model.
            DocumentViewerViewModel.Instance.Context = new UIDispatcher(this);
            DataContext = DocumentViewerViewModel.Instance;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in OnUnloaded, so the long-lived singleton's event does not
            // keep driving an unloaded page.
            DocumentViewerViewModel.Instance.PropertyChanged += OnViewModelPropertyChanged;
            UpdateDocument();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DocumentViewerViewModel.Instance.PropertyChanged -= OnViewModelPropertyChanged;
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Document")
            {
                // The update is queued on the page's dispatcher, so the viewer is only touched on
                // the UI thread, whichever thread raised the change.
                Dispatcher.BeginInvoke(() => UpdateDocument());
            }
        }

        void UpdateDocument()
        {
            var viewModel = DocumentViewerViewModel.Instance;
            // The document stream is closed after one read, so a later update with the same
            // unchanged stream (the page loaded again) leaves the text already shown.
            var document = viewModel.Document;
            if (document != null && document.CanRead)
            {
                Stream stream = null;
                try
                {
                    stream = document;
                    // "application/msword" and any unlisted type show nothing, but the finally
                    // block still closes the stream.
                    switch (viewModel.ContentType)
                    {
                        case "application/msword":
                            break;
                        case "text/plain":
                            this.documentViewer.Text = new StreamReader(stream).ReadToEnd();
                            break;
                    }
                }
                catch
                {
                    MessageBox.Show(ApplicationResources.DocumentLoadError);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
        }
    }
}
