/*
 * Gathers the app-wide services behind one interface, so a part of the app that holds an
 * IAppService can reach navigation, dialogs, file picking and sign-in without knowing the
 * implementation. Every method except CanOpenFile takes an IDispatcher as its first argument, and
 * the properties take none.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// What the application offers its parts: licence state, navigation, dialogs, the file
    /// chooser and the sign-in broker. Completed callbacks are invoked through the dispatcher.
    /// </summary>
    public interface IAppService
    {
        bool IsTrial { get; }

        void BuyApp(IDispatcher dispatcher);

        /// <summary>
        /// IsBusy and IsLoadingLanguage are the only settable members, so any holder of the
        /// interface can change them.
        /// </summary>
        bool IsBusy { get; set; }

        bool IsLoadingLanguage { get; set; }

        bool HasElevatedPermissions { get; }

        string AppVersion { get; }

        AppSettings Settings { get; }

        /// <summary>
        /// Availability comes back through the callback as an AsyncResult&lt;bool&gt; rather than
        /// as a return value, so the answer may arrive later.
        /// </summary>
        void IsNetworkAvailableAsync(IDispatcher dispatcher, Action<AsyncResult<bool>> completed);

        void GoToMain(IDispatcher dispatcher, string directoryId = "");

        void GoToConnections(IDispatcher dispatcher);

        void GoToSearch(IDispatcher dispatcher);

        void NavigateUrl(IDispatcher dispatcher, Uri url);

        void ShowErrorAsync(IDispatcher dispatcher, string message, string caption = null, Action<MessageBoxResult> completed = null);

        void ShowQuestionAsync(IDispatcher dispatcher, string message, string caption = null, Action<MessageBoxResult> completed = null);

        void ShowMessageAsync(IDispatcher dispatcher, string message, string caption = null, MessageBoxButton button = MessageBoxButton.OK, Action<MessageBoxResult> completed = null);

        void ShowFormAsync(IDispatcher dispatcher, object data, DataTemplate template = null, string caption = null, MessageBoxButton button = MessageBoxButton.OKCancel, Action<MessageBoxResult> completed = null);

        /// <summary>
        /// Each entry is the namespace's three-value Tuple whose last item is a picked FileInfo;
        /// that class keeps the file's bytes, so its content can be opened more than once.
        /// </summary>
        void ShowUploadFormAsync<M, V>(IDispatcher dispatcher, List<Tuple<M, V, FileInfo>> data, DataTemplate template = null, string caption = null, MessageBoxButton button = MessageBoxButton.OKCancel, Action<MessageBoxResult> completed = null);

        /// <summary>
        /// The result is wrapped in AsyncResponse&lt;Uri&gt;, not the AsyncResult used by
        /// IsNetworkAvailableAsync; script is enabled and the size is 480 by 320 unless given.
        /// </summary>
        void AuthenticationBrokerAsync(IDispatcher dispatcher, Uri url, Uri callbackUrl, bool isScriptEnabled = true, double width = 480, double height = 320, Action<AsyncResponse<Uri>> completed = null);

        /// <summary>
        /// One file is chosen unless multiSelect is set; each FileInfo in the result carries its
        /// name and content.
        /// </summary>
        void ChooseFilesAsync(IDispatcher dispatcher, bool multiSelect = false, string[] filters = null, Action<AsyncResponse<IEnumerable<FileInfo>>> completed = null);

        void OpenAlbum(IDispatcher dispatcher, string albumPath, int photoIndex);

        void OpenPhoto(IDispatcher dispatcher, string photoPath);

        /// <summary>
        /// Answers directly with no dispatcher and takes the same contentType and filePath as
        /// OpenFile.
        /// </summary>
        bool CanOpenFile(string contentType, string filePath);

        void OpenFile(IDispatcher dispatcher, string contentType, string filePath);
    }
}
