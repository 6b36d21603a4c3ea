using System;

namespace Obvovia.Phone.DropBox
{
    /// <summary>
    /// An error the server explained: its message is the "error" of the server's answer.
    /// </summary>
    public class DropboxException : Exception
    {
        public DropboxException(string message)
            : base(message)
        {
        }
    }
}
