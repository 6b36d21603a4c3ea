using System;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Cache Policy determines how the caching mechanism of the <see cref="FileSystemService"/> operates.
    /// </summary>
    public class FileSystemCachePolicy
    {
        /// <summary>
        /// Private, so the only never-cache policy is the shared NoCache instance.
        /// </summary>
        private FileSystemCachePolicy()
        {
            this.Type = FileSystemCacheType.Never;
            this.Duration = TimeSpan.Zero;
        }

        /// <summary>
        /// Creates a new instance of <see cref="FileSystemCachePolicy"/>
        /// </summary>
        /// <param name="duration"></param>
        public FileSystemCachePolicy(TimeSpan duration)
        {
            // Any public construction produces a Sometimes policy. The duration is stored
            // unchecked, so zero or negative values are accepted.
            this.Type = FileSystemCacheType.Sometimes;
            this.Duration = duration;
        }

        /// <summary>
        /// Duration Cache-Entries remain in the memory.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The type of the policy.
        /// </summary>
        public FileSystemCacheType Type { get; private set; }

        static FileSystemCachePolicy _nocache = new FileSystemCachePolicy();

        /// <summary>
        /// The policy to apply during operations where caching is not necessary.
        /// </summary>
        public static FileSystemCachePolicy NoCache { get { return _nocache; } }
    }
}
