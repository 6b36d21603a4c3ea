/*
 * Starts the phone app and acts as its IAppService. Startup builds a TransitionFrame, loads the
 * global file system, and then opens the main view if any connection exists or the connections
 * page if none does. The first Navigated event replaces the splash screen with that frame. Later
 * calls from view models pass an IDispatcher and queue UI work on it: navigation, message boxes,
 * popups on the frame, and phone tasks. Several members fill shared singleton view models before
 * navigating, so a page finds its data already set. IsTrial is read from the license again on each
 * launch and each activation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using Microsoft.Phone.Net.NetworkInformation;
using System.Linq;
using Obvovia.Phone.Views;
using C1.Phone;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;
using Microsoft.Phone.Controls.Primitives;

namespace Obvovia.Phone
{
    public partial class App : Application, IAppService, INotifyPropertyChanged
    {
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // The handler is attached before InitializeComponent so that exceptions raised while
            // the XAML loads also reach it.
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            InitializePhoneApplication();

            // Idle detection is turned off only while a debugger is attached, so the phone does
            // not lock during a debugging session.
            if (Debugger.IsAttached)
            {
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        Microsoft.Phone.Tasks.MarketplaceDetailTask _marketplaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();

        
        /// <summary>
        /// Reads the license state into IsTrial and raises PropertyChanged for "IsTrial", so
        /// bindings to that property refresh after each launch or activation.
        /// </summary>
        private void DetermineIsTrail()
        {
            LicenseInformation loLicenseInformation = new LicenseInformation();
            IsTrial = loLicenseInformation.IsTrial();

            // Checking for null avoids a NullReferenceException when no binding has subscribed
            // yet.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsTrial"));
        }

        /// <summary>
        /// Opens the marketplace details page. Any exception from Show is caught and ignored, so
        /// the caller gets no result or error either way.
        /// </summary>
        public void BuyApp(IDispatcher dispatcher)
        {
            try
            {
                _marketplaceDetailTask.Show();
            }
            catch
            {
            }
        }

        public bool IsTrial { get; private set; }
        
        /// <summary>
        /// Launching and Activated both reach DetermineIsTrail, so the trial state is read on a
        /// fresh start and again after the app returns from the background.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            DetermineIsTrail();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            DetermineIsTrail();
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            //Limpiar el caché del sistema de ficheros global.
            //Evita que se guarde información desactualizable.
            var fs = MainViewModel.Instance.GlobalManager.FileSystem as GlobalFileSystem;
            // The cast gives null if the manager's file system is not a GlobalFileSystem, and the
            // next line would then throw.
            fs.Cache.ClearCache();
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The flag makes repeat calls return early, so the frame, the handlers and the
            // file-system load are set up only once.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The app only gets a RootVisual in CompleteInitializePhoneApplication, which runs on
            // the frame's first Navigated event.
            RootFrame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(CompleteInitializePhoneApplication);
            RootFrame.NavigationFailed +=new NavigationFailedEventHandler(RootFrame_NavigationFailed);


            // Adds the list, list-view and breadcrumb item types to the tilt effect, so tapping
            // them animates. The effect is then turned on for the whole frame.
            TiltEffect.TiltableItems.Add(typeof(C1ListBoxItem));
            TiltEffect.TiltableItems.Add(typeof(ListViewItem));
            TiltEffect.TiltableItems.Add(typeof(MCBreadcrumbItem));

            TiltEffect.SetIsTiltEnabled(RootFrame, true);
            TiltEffect.UseLogarithmicEase = true;

            // The dispatcher wraps RootFrame, and the MainViewModel singleton gets it and this app
            // before the load starts, so the load callback and later view-model code can use them.
            var dispatcher = new UIDispatcher(RootFrame);
            
            MainViewModel.Instance.Context = dispatcher;
            MainViewModel.Instance.App = this;
            
            var fs = MainViewModel.Instance.GlobalManager.FileSystem as GlobalFileSystem;
            // The callback picks the first page: GoToMain if at least one connection was loaded,
            // otherwise GoToConnections. Both methods queue their work on the dispatcher
            // themselves.
            fs.Load((r) =>
            {
                // Cargar la configuración.
                if (fs.Connections.Count > 0)
                    dispatcher.BeginInvoke(()=>GoToMain(dispatcher));
                else
                    GoToConnections(dispatcher);
            });

            // The flag is set once the load has been started, not when its callback runs.
            phoneApplicationInitialized = true;
        }
        #endregion

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
            {
                // When the OS major version is 7 or lower, the splash image is shown as the
                // RootVisual first and animated out with a turnstile. RootFrame replaces it when
                // that transition ends. Later versions assign RootFrame right away.
                if (System.Environment.OSVersion.Version.Major <= 7)
                {
                    Image image = new Image();
                    image.Source = new BitmapImage(new Uri("SplashScreenImage.jpg", UriKind.Relative));
                    base.RootVisual = image;
                    base.RootVisual.UpdateLayout();
                    // Starting the transition on the dispatcher lets the image render before the
                    // animation begins.
                    base.RootVisual.Dispatcher.BeginInvoke(() =>
                    {
                        var transition = new Microsoft.Phone.Controls.TurnstileTransition { Mode = Microsoft.Phone.Controls.TurnstileTransitionMode.ForwardOut };
                        var trans = transition.GetTransition(image);
                        trans.Completed += delegate
                        {
                            base.RootVisual = RootFrame;
                        };
                        trans.Begin();
                    });
                }
                else
                {
                    base.RootVisual = RootFrame;
                }
            }

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region IAppService members
        /// <summary>
        /// IsBusy and IsLoadingLanguage always read false, and setting either one throws
        /// NotSupportedException.
        /// </summary>
        public bool IsBusy { get { return false; } set { throw new NotSupportedException(); } }
        public bool IsLoadingLanguage { get { return false; } set { throw new NotSupportedException(); } }
        public bool HasElevatedPermissions { get { return true; } }
        /// <summary>
        /// Takes the second comma-separated part of the assembly full name, " Version=a.b.c.d", and
        /// removes its first 9 characters (the leading space plus "Version="). It returns
        /// "va.b.c.d".
        /// </summary>
        public string AppVersion
        {
            get
            {
                var name = typeof(App).Assembly.FullName;
                return string.Format("v{0}", name.Split(',')[1].Substring(9));
            
            }
        }
        public AppSettings Settings { get { return ConfigurationManager.AppSettings; } }

        /// <summary>
        /// The network type is read inside a BackgroundWorker so the UI thread is not blocked. The
        /// result goes back through the dispatcher, so completed runs on the UI thread.
        /// </summary>
        public void IsNetworkAvailableAsync(IDispatcher dispatcher, Action<AsyncResult<bool>> completed)
        {
            var bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                // Any interface type other than None counts as available.
                bool isAvailable = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType != Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None;

                dispatcher.BeginInvoke(() =>
                {
                    completed(new AsyncResult<bool>(isAvailable));
                });
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Clears the navigation history and sets the current directory. Only after that completes
        /// does it navigate to Main.xaml, so the page opens on the new directory.
        /// </summary>
        public void GoToMain(IDispatcher dispatcher, string directoryId = "")
        {
            dispatcher.BeginInvoke(() =>
            {
                IFileSystemCurrency currency = MainViewModel.Instance.GlobalManager.CurrencyManager;
                currency.ClearHistory();
                currency.SetCurrentDirectory(directoryId, true, (r2) =>
                {
                    dispatcher.BeginInvoke(() =>
                    {
                        Uri url = new Uri("/Views/Main.xaml", UriKind.Relative);
                        // Navigation is skipped when the frame already reports Main.xaml as its
                        // current source, so a repeat call refreshes the directory without adding
                        // another page.
                        if (RootFrame.CurrentSource != url)
                            RootFrame.Navigate(url);
                    });
                });
            });
        }

        public void GoToConnections(IDispatcher dispatcher)
        {
            dispatcher.BeginInvoke(() =>
            {
                RootFrame.Navigate(new Uri("/Views/ConnectionsPage.xaml", UriKind.Relative));
            });
        }

        public void GoToSearch(IDispatcher dispatcher)
        {
            dispatcher.BeginInvoke(() =>
            {
                RootFrame.Navigate(new Uri("/Views/SearchPage.xaml", UriKind.Relative));
            });
        }

        /// <summary>
        /// Opens the URL in the phone browser. Any exception from the task is caught and ignored.
        /// </summary>
        public void NavigateUrl(IDispatcher dispatcher, Uri url)
        {
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    var task = new WebBrowserTask() { Uri = url };
                    task.Show();
                }
                catch
                {
                }
            });
        }

        public void ShowErrorAsync(IDispatcher dispatcher, string message, string caption = null, Action<MessageBoxResult> completed = null)
        {
            ShowMessageAsync(dispatcher, message, caption, MessageBoxButton.OK, completed);
        }

        public void ShowQuestionAsync(IDispatcher dispatcher, string message, string caption = null, Action<MessageBoxResult> completed = null)
        {
            ShowMessageAsync(dispatcher, message, caption, MessageBoxButton.OKCancel, completed);
        }

        /// <summary>
        /// A null caption falls back to the application name. MessageBox.Show blocks until the user
        /// dismisses the box, and then completed gets the button that was pressed.
        /// </summary>
        public void ShowMessageAsync(IDispatcher dispatcher, string message, string caption = null, MessageBoxButton button = MessageBoxButton.OK, Action<MessageBoxResult> completed = null)
        {
            dispatcher.BeginInvoke(() =>
            {
                var result = MessageBox.Show(message, caption ?? ApplicationResources.ApplicationName, button);
                if (completed != null) completed(result);
            });
        }

        /// <summary>
        /// Fills the shared FormViewModel singleton and opens the form as a 480 by 768 popup on the
        /// frame. Completed receives OK or Cancel depending on which event the view model raises
        /// first.
        /// </summary>
        public void ShowFormAsync(IDispatcher dispatcher, object data, DataTemplate template = null, string caption = null, MessageBoxButton button = MessageBoxButton.OKCancel, Action<MessageBoxResult> completed = null)
        {
            var form = new Form();
            var dataContext = FormViewModel.Instance;
            dataContext.Caption = caption ?? ApplicationResources.ApplicationName;
            dataContext.FormContent = data;
            dataContext.FormContentTemplate = template;
            
            // Both handlers are declared first so that each lambda can remove the other. After
            // either one fires, both are detached and the singleton no longer refers to this call.
            EventHandler okCallback = null, cancelCallback = null;
            okCallback = (s, e) =>
            {
                dataContext.OK -= okCallback;
                dataContext.Cancel -= cancelCallback;
                (RootFrame as TransitionFrame).ClosePopup();
                if (completed != null) completed(MessageBoxResult.OK);
            };
            cancelCallback = (s, e) =>
            {
                dataContext.OK -= okCallback;
                dataContext.Cancel -= cancelCallback;
                (RootFrame as TransitionFrame).ClosePopup();
                if (completed != null) completed(MessageBoxResult.Cancel);
            };
            dataContext.OK += okCallback;
            dataContext.Cancel += cancelCallback;

            form.DataContext = dataContext;
            (RootFrame as TransitionFrame).OpenPopup(form, 480, 768);
        }

        /// <summary>
        /// Shows a form for Item2 of the first tuple only. First throws InvalidOperationException
        /// if the list is empty.
        /// </summary>
        public void ShowUploadFormAsync<M, V>(IDispatcher dispatcher, List<Common.Tuple<M, V, Common.FileInfo>> data, DataTemplate template = null, string caption = null, MessageBoxButton button = MessageBoxButton.OKCancel, Action<MessageBoxResult> completed = null)
        {
            this.ShowFormAsync(dispatcher, data.First().Item2, template, caption, button, completed);
        }

        /// <summary>
        /// Puts the URLs and the script setting into the AuthenticationViewModel singleton, then
        /// opens the authentication control as a popup.
        /// </summary>
        public void AuthenticationBrokerAsync(IDispatcher dispatcher, Uri url, Uri callbackUrl, bool isScriptEnabled = true, double width = 480, double height = 320, Action<AsyncResponse<Uri>> completed = null)
        {
            var dataContext = AuthenticationViewModel.Instance;
            dataContext.Url = url;
            dataContext.IsScriptEnabled = isScriptEnabled;
            dataContext.CallbackUrl = callbackUrl;
            dispatcher.BeginInvoke(() =>
            {
                Uri callbackUri = null;
                var auth = new Authentication();
                // The completion handler only stores the returned Uri and closes the popup. The
                // popup's close callback then reports the Uri as a success, or reports failure if
                // the popup closed without one.
                auth.AuthenticationCompleted += (s, e) =>
                {
                    callbackUri = e.Uri;
                    (RootFrame as TransitionFrame).ClosePopup();
                };
                (RootFrame as TransitionFrame).OpenPopup(auth, 480, 768, () =>
                {
                    if (completed == null)
                        return;
                    if (callbackUri != null)
                        completed(new AsyncResponse<Uri>(callbackUri));
                    else
                        completed(new AsyncResponse<Uri>(false));
                });
                
            });
        }

        public void ChooseFilesAsync(IDispatcher dispatcher, bool multiSelect = false, string[] filters = null, Action<AsyncResponse<IEnumerable<Common.FileInfo>>> completed = null)
        {
            dispatcher.BeginInvoke(()=> {
                try
                {
                    // PhotoChooserTask yields one photo, so a successful result is always a
                    // one-item list, and any other TaskResult reports failure. If showing the task
                    // throws, completed gets the exception as an error.
                    var task = new PhotoChooserTask();
                    task.Completed+= (s, e) =>
                            {
                                if (completed == null)
                                    return;
                                if (e.TaskResult == TaskResult.OK)
                                    completed(new AsyncResponse<IEnumerable<Common.FileInfo>>(new List<Common.FileInfo>() { new Common.FileInfo(e) }));
                                else
                                    completed(new AsyncResponse<IEnumerable<Common.FileInfo>>(false));
                            };
                    task.Show();
                }
                catch (Exception e)
                {
                    if (completed != null) completed(new AsyncResponse<IEnumerable<Common.FileInfo>>(e));
                }
            });
        }

        

        /// <summary>
        /// Clears PhotoPath and sets AlbumPath and the index on the shared PhotoViewerViewModel.
        /// The viewer then loads the album before the navigation is queued.
        /// </summary>
        public void OpenAlbum(IDispatcher dispatcher, string albumPath, int photoIndex)
        {
            dispatcher.BeginInvoke(() =>
                {
                    PhotoViewerViewModel.Instance.Context = dispatcher;
                    PhotoViewerViewModel.Instance.PhotoPath = null;
                    PhotoViewerViewModel.Instance.AlbumPath = albumPath;
                    PhotoViewerViewModel.Instance.CurrentIndex = photoIndex;

                    PhotoViewerViewModel.Instance.LoadAlbum();

                    RootFrame.Navigate(new Uri("/Views/PhotoViewer.xaml", UriKind.Relative));
                });
        }

        /// <summary>
        /// Sets PhotoPath and clears AlbumPath so the shared viewer shows a single photo.
        /// </summary>
        public void OpenPhoto(IDispatcher dispatcher, string photoPath)
        {
            dispatcher.BeginInvoke(() =>
            {
                PhotoViewerViewModel.Instance.Context = dispatcher;
                PhotoViewerViewModel.Instance.PhotoPath = photoPath;
                PhotoViewerViewModel.Instance.AlbumPath = null;
                
                PhotoViewerViewModel.Instance.LoadPhoto();

                RootFrame.Navigate(new Uri("/Views/PhotoViewer.xaml", UriKind.Relative));
            });
        }

        /// <summary>
        /// The content type is lowercased, so matching ignores case. Text and PDF files depend on
        /// the file system's CanDownloadFile, PNG and JPEG are always accepted, and every other
        /// type returns false.
        /// </summary>
        public bool CanOpenFile(string contentType, string filePath)
        {
            switch (contentType.ToLower())
            {
                case "text/plain":
                case "application/pdf":
                    return MainViewModel.Instance.GlobalManager.FileSystem.CanDownloadFile(filePath);
                case "image/png":
                case "image/jpeg":
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Text and Word documents go to the document viewer with their content type, PDF goes to
        /// the PDF viewer, and PNG and JPEG go to OpenPhoto. Any other type does nothing.
        /// </summary>
        public void OpenFile(IDispatcher dispatcher, string contentType, string filePath)
        {
            switch (contentType.ToLower())
            {
                case "application/msword":
                case "text/plain":
                    // The document view model is filled and LoadDocument is called on the caller's
                    // thread. Only the page navigation is queued on the dispatcher.
                    DocumentViewerViewModel.Instance.DocumentPath = filePath;
                    DocumentViewerViewModel.Instance.ContentType = contentType;
                    DocumentViewerViewModel.Instance.LoadDocument();
                    dispatcher.BeginInvoke(() => RootFrame.Navigate(new Uri("/Views/DocumentViewerPage.xaml", UriKind.Relative)));
                    break;
                case "application/pdf":
                    DocumentViewerViewModel.Instance.DocumentPath = filePath;
                    DocumentViewerViewModel.Instance.LoadDocument();
                    dispatcher.BeginInvoke(() => RootFrame.Navigate(new Uri("/Views/PdfViewerPage.xaml", UriKind.Relative)));
                    break;
                case "image/png":
                case "image/jpeg":
                    OpenPhoto(dispatcher, filePath);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
