/*
 * Declares a current directory with back and forward navigation history, raising
 * CurrentDirectoryChanging, CurrentDirectoryChanged and HistoryChanged events.
 */
using System;
using System.Windows;

using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Interface pour la gestion du répertoire courant
    /// </summary>
    public interface IFileSystemCurrency
    {
        /// <summary>
        /// Because keepHistory defaults to true and completed to null, a call with only a path is
        /// valid.
        /// </summary>
        void SetCurrentDirectory(string path, bool keepHistory = true, Action<AsyncResult<string>> completed = null);
        string GetCurrentDirectory();
        event EventHandler CurrentDirectoryChanging;
        event EventHandler CurrentDirectoryChanged;

        int HistoryStackSize { get; set; }
        string[] GetBackwardPaths();
        string[] GetForwardPaths();
        void Back(int count);
        void Forward(int count);
        event EventHandler HistoryChanged;
        void ClearHistory();
    }
}
