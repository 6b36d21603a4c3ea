using System;

namespace C1.Phone
{
    /// <summary>
    /// Provides data for a request to navigate to a link's target.
    /// </summary>
    public class RequestNavigateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestNavigateEventArgs"/> class.
        /// </summary>
        /// <param name="target">The name of the frame to show the target in.</param>
        /// <param name="uri">The target; null when the link is not an absolute URI.</param>
        public RequestNavigateEventArgs(string target, Uri uri)
        {
            this.Target = target;
            this.Uri = uri;
        }

        /// <summary>
        /// Gets the name of the frame to show the target in.
        /// </summary>
        public string Target { get; private set; }

        /// <summary>
        /// Gets the link's target.
        /// </summary>
        public Uri Uri { get; private set; }
    }
}
