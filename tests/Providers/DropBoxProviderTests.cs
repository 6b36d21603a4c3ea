/*
 * Runs DropBoxProvider against the local DropBox. Each test signs in through Accounts, which hands
 * back a loaded DropBoxFileSystem, and works in a fresh top-level folder created on disk under the
 * service's data folder. Paths given to the file system are the folder name, then a backslash and
 * the file name.
 */
using System;
using System.IO;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// The file storage account through DropBoxProvider against the local DropBox, each test in its
    /// own folder of the data folder's dropbox.
    /// </summary>
    public class DropBoxProviderTests
    {
        private static string Folder(params string[] files)
        {
            // Eight hex characters of a new Guid, e.g. "Provider 3f2a9c1b", keep the folders of
            // different tests apart.
            string name = "Provider " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = System.IO.Path.Combine(LocalServices.Folder("dropbox"), name);
            Directory.CreateDirectory(folder);
            foreach (string file in files)
            {
                File.WriteAllBytes(System.IO.Path.Combine(folder, file), Accounts.Png(4, 3));
            }
            // Returns the bare name, because the file system lists the folder at its top level,
            // not by its disk path.
            return name;
        }

        [Fact]
        public void SignsInListsTheTopLevelAndCreatesAFolderSeenInItsListing()
        {
            string name = Folder("photo.png");
            var fileSystem = Accounts.Open<DropBoxFileSystem>(new DropBoxProvider());

            Assert.IsType<DropBoxDirectory>(Accounts.List(fileSystem.GetDirectories, "").Single(d => d.Name == name));
            var photo = Assert.IsType<DropBoxPhoto>(Accounts.List(fileSystem.GetFiles, name).Single());
            Assert.True(new Uri(photo.Thumbnail).IsAbsoluteUri);

            Assert.True(fileSystem.CanCreateDirectory(name));
            Accounts.Done<FileSystemItem>(cb => fileSystem.CreateDirectory(name, new DropBoxDirectory { Name = "made here" }, true, cb));

            // photo.png is a file, so the only directory inside the folder is the new one.
            Assert.Equal(new[] { "made here" }, Accounts.List(fileSystem.GetDirectories, name).Select(d => d.Name));
        }

        /// <summary>
        /// A connection the service no longer accepts asks for a new sign-in.
        /// </summary>
        [Fact]
        public void ARefusedConnectionIsDeniedAuthentication()
        {
            LocalServices.Folder("dropbox");
            // Built without signing in; Load gets a connection string the service never issued.
            var fileSystem = (IFileSystemExtension)new DropBoxProvider().CreateFileSystem(new GlobalDirectory());

            Assert.IsType<AuthenticationDeniedException>(LocalServices.Wait<AsyncResult>(cb => fileSystem.Load("unknown&secret", cb)).Error);
        }

        /// <summary>
        /// The properties form renames by a move within the folder; a taken name is a duplicate.
        /// </summary>
        [Fact]
        public void RenameMovesTheFileAndATakenNameIsADuplicate()
        {
            string name = Folder("a.png", "b.png");
            var fileSystem = Accounts.Open<DropBoxFileSystem>(new DropBoxProvider());
            Accounts.List(fileSystem.GetDirectories, "");
            FileSystemItem a = Accounts.List(fileSystem.GetFiles, name).Single(f => f.Name == "a.png");

            a.Name = "b.png";
            // Renaming onto b.png, which already exists, has to fail without moving a.png, because
            // the next update still renames from a.png.
            var clash = LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => fileSystem.UpdateFile(name + "\\a.png", a, cb));
            a.Name = "c.png";
            Accounts.Done<FileSystemItem>(cb => fileSystem.UpdateFile(name + "\\a.png", a, cb));

            Assert.IsType<DuplicatedFileException>(clash.Error);
            // The clash left b.png untouched and a.png is now c.png; the names are compared in the
            // order the service lists them.
            Assert.Equal(new[] { "b.png", "c.png" }, Accounts.List(fileSystem.GetFiles, name).Select(f => f.Name));
        }
    }
}
