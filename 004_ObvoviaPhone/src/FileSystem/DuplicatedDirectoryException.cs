using System;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Occurs when a Directory already exists while beeing created.
    /// </summary>
    public class DuplicatedDirectoryException : Exception
    {
        /// <summary>
        /// Only a message is taken. No inner exception or path is kept.
        /// </summary>
        public DuplicatedDirectoryException(string message)
            : base(message)
        {

        }
    }
}
