using System.IO;
using System.Windows;
using Microsoft.Phone.Controls;
using C1.Phone.PdfViewer;
using Obvovia.Phone.Common;
using Obvovia.Phone.UI.Resources;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.Views
{
	public partial class PdfViewerPage : PhoneApplicationPage
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfViewerPage"/> class.
		/// </summary>
		public PdfViewerPage()
		{
			
			InitializeComponent();

			// Each constructed page overwrites the Context on the shared Instance, so the page
			// built most recently is the one whose dispatcher the view model uses.
			DocumentViewerViewModel.Instance.Context = new UIDispatcher(this);
			this.DataContext = DocumentViewerViewModel.Instance;
			
			// Watch for page loaded/unloaded events.
			Loaded += OnLoaded;
			// The handler is attached only between Loaded and Unloaded, so a page that has left
			// the tree stops reacting to Document changes.
			Unloaded += OnUnloaded;

		}

		#region View model

		/// <summary>
		/// Handles the page loaded event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Monitor ViewModel changes.
			DocumentViewerViewModel.Instance.PropertyChanged += OnViewModelPropertyChanged;

			// Update UI state.
			UpdateDocument();

		}

		/// <summary>
		/// Handles the page unloaded event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Remove ViewModel monitoring.
			DocumentViewerViewModel.Instance.PropertyChanged -= OnViewModelPropertyChanged;
		}

		/// <summary>
		/// Handles the view model property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

			// Is document changed?
			if (e.PropertyName == "Document")
			{
				// PropertyChanged may be raised off the UI thread, so the reload goes through this
				// page's Dispatcher before it touches the viewer control.
				this.Dispatcher.BeginInvoke(() =>
				{
					// Update state.
					this.UpdateDocument();
				});
			}
		}

		/// <summary>
		/// Updates the document.
		/// </summary>
		void UpdateDocument()
		{

			var viewModel = DocumentViewerViewModel.Instance;

			// Check if has document.
			if (viewModel.Document != null)
			{
				
				// Declared outside the try so the finally block can close it even when
				// LoadDocument throws.
				Stream stream = null;

				try
				{

					// Load document.
					stream = viewModel.Document;
					// Any exception here, including one from a malformed document, ends in the
					// error message rather than propagating.
					pdfViewer.LoadDocument(stream);
				}
				catch
				{
					// Show error.
					MessageBox.Show(ApplicationResources.DocumentLoadError);
				}
				finally
				{
					// The stream is closed after every attempt, whether the load succeeded or
					// failed.
					if (stream != null)
						stream.Close();
				}

			}
			
		}
		#endregion



		/// <summary>
		/// Handles the ParsingError event of the pdfViewer control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="C1.Phone.PdfViewer.ParsingErrorEventArgs"/> instance containing the event data.</param>
		private void pdfViewer_ParsingError(object sender, C1.Phone.PdfViewer.ParsingErrorEventArgs e)
		{

		}

	}
}
