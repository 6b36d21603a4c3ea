using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// The video account through YouTubeProvider against the local YouTube, whose channel is the
    /// data folder's youtube/default; the client tests count that channel, hence one collection.
    /// </summary>
    [Collection("YouTube channel")]
    public class YouTubeProviderTests
    {
        /// <summary>
        /// The upload action of YouTubeActionManager; the video shows among the uploads at the top.
        /// </summary>
        [Fact]
        public void SignsInListsTheTopLevelAndUploadsAVideoSeenInItsListing()
        {
            string playlist = "Provider list " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(System.IO.Path.Combine(LocalServices.Folder("youtube"), "default", playlist));
            string clip = "Provider clip " + Guid.NewGuid().ToString("N").Substring(0, 8) + ".mp4";
            var provider = new YouTubeProvider();
            var fileSystem = Accounts.Open<YouTubeFileSystem>(provider);

            Assert.IsType<YoutubePlaylist>(Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == playlist));
            var upload = Accounts.Upload(provider, fileSystem, "", YouTubeResources.UploadVideosLabel, clip, new byte[] { 1, 2, 3 });

            Assert.True(upload.Success);
            Assert.Contains(Accounts.List(fileSystem.GetFiles, ""), v => v.Name == clip);
        }
    }
}
