/*
 * Carries the text block that BuildContent has just added to a page element and indexed by its
 * word's start.
 */
using System;
using System.Windows.Controls;

namespace C1.Phone.PdfViewer
{
    // Provides arguments for <see cref="PdfParser.TextBlockAdded"/> event.
    internal class TextBlockAddedEventArgs : EventArgs
    {
        internal TextBlockAddedEventArgs(TextBlock textBlock)
        {
            this.TextBlock = textBlock;
        }

        public TextBlock TextBlock { get; private set; }
    }
}
