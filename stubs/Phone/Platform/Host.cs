// Stand-in for what the phone itself answers the app: the message box (System.Windows.MessageBox)
// and the choosers and launchers (see Tasks.cs) go through one host interface that the host
// program, or a test, sets. Unset, a message box answers its default and a chooser is cancelled.
using System;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: InternalsVisibleTo("Obvovia.Tests")]

namespace Microsoft.Phone
{
    /// <summary>
    /// The phone's side of the dialogs and tasks: the host program shows them to the user.
    /// </summary>
    public interface IPhoneHost
    {
        /// <summary>
        /// Shows a message box and returns the user's answer (OK or Cancel).
        /// </summary>
        MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button);

        /// <summary>
        /// Lets the user choose a photo: its file path, or null when they cancel.
        /// </summary>
        string ChoosePhoto();

        /// <summary>
        /// The phone's browser would open this address.
        /// </summary>
        void OpenWebBrowser(Uri uri);

        /// <summary>
        /// The store would open this app's page: "detail" (to buy it) or "review".
        /// </summary>
        void OpenMarketplace(string page);

        /// <summary>
        /// The app closed itself (the back key at its first page).
        /// </summary>
        void Exit();
    }

    public static class PhoneHost
    {
        /// <summary>
        /// The host answering the app, or null (message boxes answer their default).
        /// </summary>
        public static IPhoneHost Host { get; set; }
    }
}

namespace System.Windows
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>
        /// Asks the host; without one, the box answers OK, as when the user presses its default.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var host = Microsoft.Phone.PhoneHost.Host;
            return host == null ? MessageBoxResult.OK : host.ShowMessageBox(messageBoxText, caption ?? "", button);
        }
    }
}
