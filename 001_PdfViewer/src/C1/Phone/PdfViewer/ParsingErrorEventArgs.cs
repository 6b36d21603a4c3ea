using System;

namespace C1.Phone.PdfViewer
{
    /// <summary>
    /// Provides data for the <see cref="C1PdfViewer.ParsingError"/> event: a part of the document
    /// that could not be read.
    /// </summary>
    public class ParsingErrorEventArgs : EventArgs
    {
        internal ParsingErrorEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// Gets the error met while reading the document.
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
