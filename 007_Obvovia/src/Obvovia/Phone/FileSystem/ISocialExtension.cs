using System;
using System.Collections.Generic;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Extension for the comments and likes of an item; the paths are those of the file system that
    /// implements it. A file system that cannot do one of them answers false to its Can... check.
    /// </summary>
    public interface ISocialExtension
    {
        event EventHandler CommentsChanged;

        bool CanAddComment(string path);
        void GetCommentsAsync(string path, Action<AsyncResult<IList<FileSystemComment>>> completed);
        void AddCommentAsync(string path, string message, Action<AsyncResult> completed);

        bool CanThumbUp(string path);
        void AddThumbUp(string path, Action<AsyncResult> completed);
        void RemoveThumbUp(string path, Action<AsyncResult> completed);
        void GetThumbsUpAsync(string path, Action<AsyncResult<IList<FileSystemPerson>>> completed);
    }
}
