using System.IO.IsolatedStorage;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Represents a YouTube subscription.
    /// </summary>
    public class YouTubeSubscription : FileSystemDirectory
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="YouTubeSubscription"/> class.
        /// </summary>
        public YouTubeSubscription()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YouTubeSubscription"/> class.
        /// </summary>
        internal YouTubeSubscription(Obvovia.Phone.Google.YouTube.Subscription subscription)
        {

            // Name takes the display form of the user name and User takes its raw value. UserName
            // must be non-null, or this constructor throws.
            this.Id = subscription.Id;
            this.Name = subscription.UserName.Display;
            this.User = subscription.UserName.Value;
            this.ETag = subscription.ETag;

        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <value>The user.</value>
        public string User { get; private set; }

        /// <summary>
        /// Gets the E tag.
        /// </summary>
        /// <value>The E tag.</value>
        public string ETag { get; private set; }
        

    }
}
