using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// A DropBox account linked through DropBoxProvider and browsed through DropBoxFileSystem,
    /// against the DropBox replacement (each test in its own folder of DIR/dropbox).
    /// </summary>
    public class DropBoxProviderTests
    {
        private static string Folder(params string[] files)
        {
            string name = "provider " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = System.IO.Path.Combine(LocalServices.Folder("dropbox"), name);
            Directory.CreateDirectory(folder);
            foreach (string file in files)
            {
                File.WriteAllBytes(System.IO.Path.Combine(folder, file), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            }
            return name;
        }

        [Fact]
        public void SignsInListsTheTopLevelAndCreatesAFolder()
        {
            string name = Folder("photo.jpg");
            var fileSystem = Accounts.Open<DropBoxFileSystem>(new DropBoxProvider());

            Assert.IsType<DropBoxDirectory>(Assert.Single(Accounts.List(fileSystem.GetDirectories, ""), d => d.Name == name));
            var photo = Assert.IsType<DropBoxPhoto>(Assert.Single(Accounts.List(fileSystem.GetFiles, name)));
            Assert.True(photo.HasThumbnail);
            Assert.True(new Uri(photo.Thumbnail).IsAbsoluteUri);

            Assert.True(fileSystem.CanCreateDirectory(name));
            Accounts.Done<FileSystemItem>(cb => fileSystem.CreateDirectory(name, new DropBoxDirectory { Name = "made here" }, true, cb));

            Assert.Equal(new[] { "made here" }, Accounts.List(fileSystem.GetDirectories, name).Select(d => d.Name));
        }

        /// <summary>
        /// The properties form renames by moving within the folder; a taken name is a duplicate.
        /// </summary>
        [Fact]
        public void RenameMovesTheFileAndATakenNameIsADuplicate()
        {
            string name = Folder("a.jpg", "b.jpg");
            var fileSystem = Accounts.Open<DropBoxFileSystem>(new DropBoxProvider());
            Accounts.List(fileSystem.GetDirectories, "");
            var files = Accounts.List(fileSystem.GetFiles, name);

            FileSystemItem a = files.Single(f => f.Name == "a.jpg");
            a.Name = "b.jpg";
            var clash = LocalServices.Wait<Obvovia.Phone.Common.AsyncResult<FileSystemItem>>(cb => fileSystem.UpdateFile(name + "\\a.jpg", a, cb));
            a.Name = "c.jpg";
            Accounts.Done<FileSystemItem>(cb => fileSystem.UpdateFile(name + "\\a.jpg", a, cb));

            Assert.IsType<DuplicatedFileException>(clash.Error);
            Assert.Equal(new[] { "b.jpg", "c.jpg" }, Accounts.List(fileSystem.GetFiles, name).Select(f => f.Name));
        }
    }
}
