/*
 * Tests drive GoogleDriveClient against a local Drive service whose files and folders are the
 * contents of LocalServices.Folder("drive"). Each test writes real files there, then lists,
 * searches, creates, uploads, copies, renames, moves, downloads or deletes through the client, and
 * checks both the returned metadata and the disk. Every client call takes a callback, and Wait
 * turns each one into a blocking call. One access token is fetched lazily by SignIn and shared by
 * all tests. FolderQuery separates folders from files: "=" lists the folders under a parent id and
 * "!=" lists everything else under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Browser;
using Obvovia.Phone.Common;
using Obvovia.Phone.Google;
using Obvovia.Phone.Google.Drive;
using Obvovia.Tests.Services;
using Xunit;
using DriveFile = Obvovia.Phone.Google.Drive.File;

namespace Obvovia.Tests.Drive
{
    /// <summary>
    /// GoogleDriveClient against the local Drive, with the queries and bodies that the app's
    /// GoogleDriveFileSystem sends. Each test works in its own folder of the data folder.
    /// </summary>
    public class GoogleDriveClientTests
    {
        /// <summary>
        /// The Drive folder mime type. FolderQuery compares items against it, and Insert sets it to
        /// make the new item a folder.
        /// </summary>
        private const string Folder = "application/vnd.google-apps.folder";

        /// <summary>
        /// Lazy makes sign-in run once, on first use, with the token shared by every test instance.
        /// With the default thread-safety mode, an exception from SignIn is cached, so every later
        /// test fails the same way.
        /// </summary>
        private static readonly Lazy<string> _token = new Lazy<string>(SignIn);

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a new client. Reading
        /// _token.Value here forces sign-in before any test body runs.
        /// </summary>
        private readonly GoogleDriveClient _client = new GoogleDriveClient(_token.Value);

        #region Browse and search

        [Fact]
        public void ListsFoldersAndFilesOfRootAndSubfolder()
        {
            // Data empties and recreates the folder, so leftovers from an earlier run cannot break
            // the Single calls or the exact title lists below.
            string dir = Data("Browse");
            Directory.CreateDirectory(Path.Combine(dir, "Sub"));
            System.IO.File.WriteAllText(Path.Combine(dir, "notes.txt"), "hello");
            // A PNG header: 3 x 2 pixels.
            System.IO.File.WriteAllBytes(Path.Combine(dir, "photo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 3, 0, 0, 0, 2, 8, 2, 0, 0, 0 });

            // The root's folder children must include "Browse", and that folder's only parent must
            // report IsRoot.
            var rootFolders = Files(FolderQuery("=", "root"));
            var browse = rootFolders.Single(f => f.Title == "Browse");
            Assert.Equal(Folder, browse.MimeType);
            Assert.True(browse.Parents.Single().IsRoot);
            // The "!=" query returns only non-folders, so the folder must be absent from it.
            Assert.DoesNotContain(Files(FolderQuery("!=", "root")), f => f.Title == "Browse");

            // Only the subfolder is a folder child of Browse, because the two files are excluded
            // by the "=" query.
            Assert.Equal(new[] { "Sub" }, Files(FolderQuery("=", browse.Id)).Select(f => f.Title));
            // The list is sorted by title because the service's order is not part of the check.
            // Index 0 is notes.txt and index 1 is photo.png.
            var files = Files(FolderQuery("!=", browse.Id)).OrderBy(f => f.Title).ToList();
            Assert.Equal(new[] { "notes.txt", "photo.png" }, files.Select(f => f.Title));
            Assert.Equal("text/plain", files[0].MimeType);
            // The text file has no image metadata, while the PNG's width and height must come out
            // as 3 and 2.
            Assert.Null(files[0].ImageMediaMetadata);
            Assert.Equal("image/png", files[1].MimeType);
            Assert.Equal("png", files[1].FileExtension);
            Assert.Equal(new[] { 3, 2 }, new[] { files[1].ImageMediaMetadata.Width, files[1].ImageMediaMetadata.Height });
            Assert.Equal(browse.Id, files[1].Parents.Single().Id);
            Assert.False(files[1].Parents.Single().IsRoot);
            // WebContentLink must parse as an absolute URI.
            Assert.True(Uri.IsWellFormedUriString(files[1].WebContentLink, UriKind.Absolute));

            // Ids stay the same across calls, and an id gets its item.
            Assert.Equal(browse.Id, Files(FolderQuery("=", "root")).Single(f => f.Title == "Browse").Id);
            // Passing a fields list checks that GetFileAsync by id works with a partial field
            // selection and still fills Title and AlternateLink.
            var got = Wait<AsyncResult<DriveFile>>(cb => _client.GetFileAsync(browse.Id, "id,title,parents(id,isRoot),mimeType,alternateLink,shared", cb));
            Assert.Equal("Browse", got.Result.Title);
            // new Uri throws on a malformed string, so this line really checks that AlternateLink
            // parses.
            Assert.NotNull(new Uri(got.Result.AlternateLink));
        }

        /// <summary>
        /// Each term must match exactly one of the four files. "QUAGGA" appears only in the text of
        /// plain.txt and in lower case, so that case checks content search without regard to case.
        /// </summary>
        [Theory]
        [InlineData("zebra", "zebra-stripes.txt")]
        [InlineData("QUAGGA", "plain.txt")]
        [InlineData("o'neil", "o'neil's.txt")]
        [InlineData("back\\slash", "back\\slash.txt")]
        public void SearchFindsTitlesAndTextByFullText(string term, string title)
        {
            string dir = Data("Search");
            // The other files have empty bodies, so their matches can come only from their titles.
            System.IO.File.WriteAllText(Path.Combine(dir, "zebra-stripes.txt"), "");
            System.IO.File.WriteAllText(Path.Combine(dir, "plain.txt"), "a quagga in the text");
            System.IO.File.WriteAllText(Path.Combine(dir, "o'neil's.txt"), "");
            System.IO.File.WriteAllText(Path.Combine(dir, "back\\slash.txt"), "");

            // Escaped as GoogleDriveFileSystem.SearchAsync does.
            var escaped = term.Replace("\\", "\\\\").Replace("'", "\\'");
            // Backslashes are doubled before quotes are escaped, so an escaped quote's backslash
            // is not doubled again. For example, back\slash becomes back\\slash, and a term with
            // an apostrophe gets \' in its place.
            var found = Files(string.Format("fullText contains '{0}' and trashed=false", escaped));

            // Exactly one title is expected, so a term that matched a second file would fail.
            Assert.Equal(new[] { title }, found.Select(f => f.Title));
        }

        #endregion

        #region Changes

        [Fact]
        public void CreatesFolderAndUploadsIntoIt()
        {
            // Insert makes a folder under the root, and the service must create a matching
            // directory named by the returned title.
            var folder = Insert("Created", "root");
            string dir = Path.Combine(LocalServices.Folder("drive"), folder.Title);
            Assert.Equal(Folder, folder.MimeType);
            Assert.True(Directory.Exists(dir));

            // The app uploads a photo without a name.
            var progress = new List<double>();
            // The metadata has no Title, and the same object is reused for both uploads into the
            // folder.
            var meta = new DriveFile { MimeType = "image/jpeg", Parents = new[] { new Parent { Id = folder.Id } } };
            // progress.Add collects the percentages reported by the first upload. The second
            // upload passes null for progress.
            var first = Wait<AsyncResult<DriveFile>>(cb => _client.UploadFileAsync(meta, new MemoryStream(new byte[] { 1, 2, 3 }), progress.Add, cb)).Result;
            var second = Wait<AsyncResult<DriveFile>>(cb => _client.UploadFileAsync(meta, new MemoryStream(new byte[] { 4 }), null, cb)).Result;

            // The last progress report must be 100.
            Assert.Equal(100, progress.Last());
            Assert.Equal("image/jpeg", first.MimeType);
            Assert.Equal(new byte[] { 1, 2, 3 }, System.IO.File.ReadAllBytes(Path.Combine(dir, first.Title)));
            // Two untitled uploads into the same folder must get different names.
            Assert.NotEqual(first.Title, second.Title);
            // Ids are compared after sorting because the listing order is not fixed.
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(i => i), Files(FolderQuery("!=", folder.Id)).Select(f => f.Id).OrderBy(i => i));
            Assert.Equal("image/jpeg", Files(FolderQuery("!=", folder.Id)).First().MimeType);
        }

        [Fact]
        public void CopiesRenamesMovesDownloadsAndDeletes()
        {
            string dir = Data("Changes");
            System.IO.File.WriteAllText(Path.Combine(dir, "a.txt"), "content");
            // The Changes folder's id is looked up among the root's folders.
            var changes = Files(FolderQuery("=", "root")).Single(f => f.Title == "Changes");
            var target = Insert("Target", changes.Id);
            // Target is a folder, so the only non-folder child is a.txt.
            var file = Files(FolderQuery("!=", changes.Id)).Single();

            // A copy with only Parents set keeps the title a.txt and is placed in Target on disk,
            // under a new id.
            var copy = Wait<AsyncResult<DriveFile>>(cb => _client.CopyFileAsync(file.Id, new DriveFile { Parents = new[] { new Parent { Id = target.Id } } }, null, cb)).Result;
            Assert.Equal("content", System.IO.File.ReadAllText(Path.Combine(dir, "Target", "a.txt")));
            Assert.NotEqual(file.Id, copy.Id);

            // A rename updates only the Title. The id stays the same and the file is renamed on
            // disk.
            var renamed = Update(new DriveFile { Id = file.Id, Title = "b.txt" });
            Assert.Equal(file.Id, renamed.Result.Id);
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "b.txt")));

            // Moving the folder keeps the ids of what it holds.
            var sub = Insert("Sub", changes.Id);
            // Target is moved under Sub by replacing its Parents. The copy inside it moves on disk
            // along with it.
            Update(new DriveFile { Id = target.Id, Parents = new[] { new Parent { Id = sub.Id } } });
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "Sub", "Target", "a.txt")));
            // After the move, the copy's id still resolves and its parent is still Target.
            var moved = Wait<AsyncResult<DriveFile>>(cb => _client.GetFileAsync(copy.Id, null, cb)).Result;
            Assert.Equal(target.Id, moved.Parents.Single().Id);

            // The moved item's DownloadUrl serves the copied content.
            var download = Wait<AsyncResult<Stream>>(cb => _client.DownloadFileAsync(new Uri(moved.DownloadUrl), cb));
            Assert.Equal("content", new StreamReader(download.Result).ReadToEnd());

            // Deleting Sub removes its whole tree, including Target and the copy.
            var deleted = Wait<AsyncResult>(cb => _client.DeleteFileAsync(sub.Id, cb));
            Assert.Null(deleted.Error);
            Assert.False(Directory.Exists(Path.Combine(dir, "Sub")));
            // The copy's id no longer resolves, and the error message says so.
            var gone = Wait<AsyncResult<DriveFile>>(cb => _client.GetFileAsync(copy.Id, null, cb));
            Assert.Contains("File not found", gone.Error.Message);
        }

        #endregion

        #region Errors

        /// <summary>
        /// When move is true, Same is moved into Other, which already holds a Same. When move is
        /// false, Same is renamed to Taken, which is a sibling folder. Both cases must be refused.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NameClashGivesAlreadyExists(bool move)
        {
            // Each case gets its own data folder so the two cases don't share state.
            string dir = Data(move ? "ClashMove" : "ClashRename");
            Directory.CreateDirectory(Path.Combine(dir, "Other", "Same"));
            Directory.CreateDirectory(Path.Combine(dir, "Same"));
            Directory.CreateDirectory(Path.Combine(dir, "Taken"));
            // The root folder whose title matches the data folder's name is looked up.
            var parent = Files(FolderQuery("=", "root")).Single(f => f.Title == Path.GetFileName(dir));
            // ToDictionary throws on a duplicate title. Only the direct folder children Other,
            // Same and Taken are listed; Other/Same is one level deeper.
            var folders = Files(FolderQuery("=", parent.Id)).ToDictionary(f => f.Title);

            var body = move
                ? new DriveFile { Id = folders["Same"].Id, Parents = new[] { new Parent { Id = folders["Other"].Id } } }
                : new DriveFile { Id = folders["Same"].Id, Title = "Taken" };
            var r = Update(body);

            // The refused change must leave Same where it was.
            Assert.Contains("already exists", r.Error.Message);
            Assert.True(Directory.Exists(Path.Combine(dir, "Same")));
        }

        [Fact]
        public void UnknownTokenIsRefused()
        {
            // A client built with an unrecognised token must fail even a plain root listing.
            var r = Wait<AsyncResult<IList<DriveFile>>>(cb => new GoogleDriveClient("unknown").GetFilesAsync(FolderQuery("=", "root"), null, cb));

            Assert.Equal("Invalid Credentials", r.Error.Message);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A new folder of the drive's data (a test's own name, emptied first).
        /// </summary>
        private static string Data(string name)
        {
            // Reads the token first, so sign-in has run before the test writes any files.
            _ = _token.Value;
            string dir = Path.Combine(LocalServices.Folder("drive"), name);
            if (Directory.Exists(dir))
            {
                // The delete is recursive, so the folder's whole earlier contents go.
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string FolderQuery(string op, string parentId)
        {
            // For example, FolderQuery("=", "root") gives mimeType =
            // 'application/vnd.google-apps.folder' and 'root' in parents and trashed=false.
            // parentId is inserted without escaping.
            return string.Format("mimeType {0} '{1}' and '{2}' in parents and trashed=false", op, Folder, parentId);
        }

        private IList<DriveFile> Files(string q)
        {
            // null asks for the default fields, and the assert makes any listing error fail the
            // calling test.
            var r = Wait<AsyncResult<IList<DriveFile>>>(cb => _client.GetFilesAsync(q, null, cb));
            Assert.Null(r.Error);
            return r.Result;
        }

        private DriveFile Insert(string title, string parentId)
        {
            var body = new DriveFile { Title = title, MimeType = Folder, Parents = new[] { new Parent { Id = parentId } } };
            // The Folder mime type makes the inserted item a folder under parentId.
            return Wait<AsyncResult<DriveFile>>(cb => _client.InsertFileAsync(body, null, cb)).Result;
        }

        private AsyncResult<DriveFile> Update(DriveFile body)
        {
            // Returns the whole AsyncResult so callers can inspect Error, as the clash test does.
            return Wait<AsyncResult<DriveFile>>(cb => _client.UpdateFileAsync(body, null, cb));
        }

        private static T Wait<T>(Action<Action<T>> call)
        {
            return LocalServices.Wait(call);
        }

        /// <summary>
        /// Signs in as the app does: the sign-in page's redirect gives a code, which GoogleClient
        /// exchanges for an access token.
        /// </summary>
        private static string SignIn()
        {
            // Reuses the YouTube tests' sign-in with the Drive scope and keeps only the access
            // token.
            return Obvovia.Tests.YouTube.GoogleClientTests.SignIn("https://www.googleapis.com/auth/drive").AccessToken;
        }

        #endregion
    }
}
