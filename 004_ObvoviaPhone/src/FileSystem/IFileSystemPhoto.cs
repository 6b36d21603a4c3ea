using System;
using System.Windows;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Interface pour visionner une ou plusieurs photos
    /// </summary>
    public interface IFileSystemPhoto
    {
        /// <summary>
        /// Read-only size; the image is given as a Uri, not a stream.
        /// </summary>
        double Width { get; }
        double Height { get; }
        Uri Content { get; }
    }
}
