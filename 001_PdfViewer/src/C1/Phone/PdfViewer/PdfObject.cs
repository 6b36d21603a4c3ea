using System.Collections.Generic;

namespace C1.Phone.PdfViewer
{
    // Represents an indirect PDF object (a page, an action) by its dictionary. Objects are
    // compared by identity: a destination names the very page object it leads to.
    internal class PdfObject
    {
        internal PdfObject(Dictionary<string, object> dictionary)
        {
            this.Dictionary = dictionary;
        }

        /// <summary>
        /// The object's dictionary: names are keys such as "/Type", strings are raw bytes, arrays
        /// are lists and references to other objects are <see cref="PdfObject"/>s.
        /// </summary>
        public Dictionary<string, object> Dictionary { get; private set; }
    }
}
