using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// A YouTube account linked through YouTubeProvider and browsed through YouTubeFileSystem,
    /// against the YouTube replacement, whose channel is DIR/youtube/default (shared with the client
    /// tests, which count it, hence one collection).
    /// </summary>
    [Collection("YouTube channel")]
    public class YouTubeProviderTests
    {
        [Fact]
        public void SignsInListsTheTopLevelAndUploadsAVideo()
        {
            string playlist = "provider list " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(System.IO.Path.Combine(LocalServices.Folder("youtube"), "default", playlist));
            string title = "provider clip " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var fileSystem = Accounts.Open<YouTubeFileSystem>(new YouTubeProvider());

            Assert.IsType<YoutubePlaylist>(Assert.Single(Accounts.List(fileSystem.GetDirectories, ""), d => d.Name == playlist));
            Assert.True(fileSystem.CanUploadFile(""));
            Accounts.Done<FileSystemItem>(cb => fileSystem.UploadFile("", new YouTubeVideo { Name = title + ".mp4" }, new MemoryStream(new byte[] { 1, 2, 3 }), p => { }, cb));

            Assert.Contains(Accounts.List(fileSystem.GetFiles, ""), v => v.Name == title + ".mp4");
        }
    }
}
