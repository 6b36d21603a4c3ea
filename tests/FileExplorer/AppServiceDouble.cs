/*
 * Test doubles for the file explorer. InlineDispatcher runs dispatched work at once.
 * ExplorerManager fixes FileSystemManager to one given file system and a fresh AppServiceDouble.
 * AppServiceDouble answers IAppService from public fields that a test sets and records the errors,
 * questions and opened files. Navigation, photo viewing and most dialogs throw
 * NotSupportedException, so a test that reaches them fails. Sign-in follows real redirects of the
 * local services.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;

namespace Obvovia.Tests.FileExplorer
{
    /// <summary>
    /// Runs dispatched work at once, on the caller's thread.
    /// </summary>
    public class InlineDispatcher : IDispatcher
    {
        public void BeginInvoke(Action action)
        {
            // Runs the action synchronously, so any callback it triggers finishes before
            // BeginInvoke returns.
            action();
        }
    }

    /// <summary>
    /// The explorer's manager over one file system, with the app's services as a test sets them.
    /// </summary>
    public class ExplorerManager : FileSystemManager
    {
        private readonly IFileSystemAsync _fileSystem;

        public ExplorerManager(IFileSystemAsync fileSystem)
            : base(new AppServiceDouble())
        {
            _fileSystem = fileSystem;
        }

        public override IFileSystemAsync FileSystem
        {
            get { return _fileSystem; }
        }
    }

    /// <summary>
    /// The app's services as a test sets them: licence, network and the user's answer to
    /// questions; it records the messages shown and the files opened.
    /// </summary>
    public class AppServiceDouble : IAppService
    {
        public bool IsTrial { get; set; }
        /// <summary>
        /// The result IsNetworkAvailableAsync reports, true unless a test changes it.
        /// </summary>
        public bool NetworkAvailable = true;
        /// <summary>
        /// The answer given to every question and to the upload form.
        /// </summary>
        public MessageBoxResult Answer = MessageBoxResult.OK;
        public List<string> Questions = new List<string>();
        public List<string> Errors = new List<string>();
        public int BuyAppCalls;
        /// <summary>
        /// CanOpenFile returns true only for this content type.
        /// </summary>
        public string OpenableContentType;
        public List<string> OpenedFiles = new List<string>();
        /// <summary>
        /// null makes the chooser report a dismissal.
        /// </summary>
        public List<FileInfo> ChosenFiles;

        /// <summary>
        /// Only counts the calls so a test can check that a purchase was offered.
        /// </summary>
        public void BuyApp(IDispatcher dispatcher) { BuyAppCalls++; }
        public bool IsBusy { get; set; }
        public bool IsLoadingLanguage { get; set; }
        /// <summary>
        /// Fixed values: no elevated permissions, version "1.0" and null Settings.
        /// </summary>
        public bool HasElevatedPermissions { get { return false; } }
        public string AppVersion { get { return "1.0"; } }
        public AppSettings Settings { get { return null; } }

        public void IsNetworkAvailableAsync(IDispatcher dispatcher, Action<AsyncResult<bool>> completed)
        {
            // Answers synchronously with the current NetworkAvailable value.
            completed(new AsyncResult<bool>(NetworkAvailable));
        }

        public void ShowErrorAsync(IDispatcher dispatcher, string message, string caption = null, Action<MessageBoxResult> completed = null)
        {
            // Only records the message; completed is not called.
            Errors.Add(message);
        }

        public void ShowQuestionAsync(IDispatcher dispatcher, string message, string caption = null, Action<MessageBoxResult> completed = null)
        {
            Questions.Add(message);
            // completed is called without a null check, so callers must pass one.
            completed(Answer);
        }

        /// <summary>
        /// The match is exact: a null OpenableContentType matches only a null content type.
        /// </summary>
        public bool CanOpenFile(string contentType, string filePath) { return contentType == OpenableContentType; }
        public void OpenFile(IDispatcher dispatcher, string contentType, string filePath) { OpenedFiles.Add(filePath); }

        public void GoToMain(IDispatcher dispatcher, string directoryId = "") { throw new NotSupportedException(); }
        public void GoToConnections(IDispatcher dispatcher) { throw new NotSupportedException(); }
        public void GoToSearch(IDispatcher dispatcher) { throw new NotSupportedException(); }
        public void NavigateUrl(IDispatcher dispatcher, Uri url) { throw new NotSupportedException(); }
        public void ShowMessageAsync(IDispatcher dispatcher, string message, string caption = null, MessageBoxButton button = MessageBoxButton.OK, Action<MessageBoxResult> completed = null) { throw new NotSupportedException(); }
        public void ShowFormAsync(IDispatcher dispatcher, object data, DataTemplate template = null, string caption = null, MessageBoxButton button = MessageBoxButton.OKCancel, Action<MessageBoxResult> completed = null) { throw new NotSupportedException(); }
        /// <summary>
        /// Answers with Answer without looking at the data.
        /// </summary>
        public void ShowUploadFormAsync<M, V>(IDispatcher dispatcher, List<Obvovia.Phone.Common.Tuple<M, V, FileInfo>> data, DataTemplate template = null, string caption = null, MessageBoxButton button = MessageBoxButton.OKCancel, Action<MessageBoxResult> completed = null) { completed(Answer); }

        /// <summary>
        /// The sign-in popup: opens the page through the phone's network and follows its
        /// redirects until one reaches the callback address, which it hands back.
        /// </summary>
        public void AuthenticationBrokerAsync(IDispatcher dispatcher, Uri url, Uri callbackUrl, bool isScriptEnabled = true, double width = 480, double height = 320, Action<AsyncResponse<Uri>> completed = null)
        {
            // Follows at most 10 hops, and stops early when a page gives no redirect.
            for (int redirects = 0; url != null && redirects < 10; redirects++)
            {
                // An ordinal prefix match, so a callback address followed by a query string still
                // counts as reached.
                if (url.AbsoluteUri.StartsWith(callbackUrl.AbsoluteUri, StringComparison.Ordinal))
                {
                    completed(new AsyncResponse<Uri>(url));
                    return;
                }
                string location = LocalServices.Redirect(url.AbsoluteUri);
                // A relative Location is resolved against the current address.
                url = location == null ? null : new Uri(url, location);
            }
            // Reached when the hops run out or a page gives no redirect, and reports failure.
            completed(new AsyncResponse<Uri>(false));
        }

        /// <summary>
        /// The photo chooser: picks ChosenFiles, or is dismissed when there are none.
        /// </summary>
        public void ChooseFilesAsync(IDispatcher dispatcher, bool multiSelect = false, string[] filters = null, Action<AsyncResponse<IEnumerable<FileInfo>>> completed = null)
        {
            // Only null means dismissed; an empty list is handed back as a successful choice of no
            // files.
            completed(ChosenFiles == null ? new AsyncResponse<IEnumerable<FileInfo>>(false) : new AsyncResponse<IEnumerable<FileInfo>>(ChosenFiles));
        }

        public void OpenAlbum(IDispatcher dispatcher, string albumPath, int photoIndex) { throw new NotSupportedException(); }
        public void OpenPhoto(IDispatcher dispatcher, string photoPath) { throw new NotSupportedException(); }
    }
}
