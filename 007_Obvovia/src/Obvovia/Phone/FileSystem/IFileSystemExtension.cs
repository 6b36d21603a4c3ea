/*
 * Loads from a connection string, reports completion through an AsyncResult callback, and unloads
 * with no callback.
 */
using System;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem
{
    public interface IFileSystemExtension
    {
        void Load(string connection, Action<AsyncResult> completed);
        void Unload();
    }
}
