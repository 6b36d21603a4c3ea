using System;

using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Extension pour effectuer des recherches
    /// </summary>
    public interface ISearchExtension
    {
        /// <summary>
        /// Results arrive only through completed, as FileSystemSearchItem entries for query under
        /// path.
        /// </summary>
        void SearchAsync(string path, string query, Action<AsyncResult<System.Collections.Generic.IList<FileSystemSearchItem>>> completed);
    }
}
