/*
 * Tests the file system's cache policy through MemoryFileSystem: the default NoCache policy and
 * switching to a timed one, how directory listings come back under Never and under Sometimes, and
 * how downloads are saved to and served from the cache. With Deferred set, answers wait until
 * MemoryFileSystem.Pump, so a test can see a listing before and after its data arrives. Saved-file
 * tests use a GUID-based folder name and clear the cache in finally.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Xunit;

// Count is asserted as a number on purpose: these lists are read by index, and their
// enumerators give only what they already hold.
#pragma warning disable xUnit2013

namespace Obvovia.Tests.Core
{
    /// <summary>
    /// The cache policy: listings kept per folder under Sometimes, passed straight through under
    /// Never; downloaded files saved in isolated storage while SaveFiles is on.
    /// </summary>
    public class CachePolicyTests
    {
        /// <summary>
        /// Reads the whole stream as text and disposes it, so each stream a test checks can be read
        /// only once.
        /// </summary>
        static string Text(Stream s)
        {
            using (var reader = new StreamReader(s))
                return reader.ReadToEnd();
        }

        #region Policy

        [Fact]
        public void ThePolicyDefaultsToNoCacheWhileFilesAreSaved()
        {
            var fs = new MemoryFileSystem();

            // NoCache is checked by reference, so the default is expected to be that one shared
            // instance.
            Assert.Same(FileSystemCachePolicy.NoCache, fs.CachePolicy);
            Assert.Equal(FileSystemCacheType.Never, fs.CachePolicy.Type);
            Assert.Equal(TimeSpan.Zero, fs.CachePolicy.Duration);
            Assert.True(fs.Cache.SaveFiles);

            fs.CachePolicy = new FileSystemCachePolicy(TimeSpan.FromMinutes(5));
            // The policy set on fs is expected to be seen through fs.Cache too; a non-zero
            // duration gives the Sometimes type.
            Assert.Equal(FileSystemCacheType.Sometimes, fs.Cache.CachePolicy.Type);
            Assert.Equal(TimeSpan.FromMinutes(5), fs.CachePolicy.Duration);
        }

        #endregion

        #region Listings

        [Fact]
        public void NeverHandsOverTheBackEndsAnswer()
        {
            var fs = new MemoryFileSystem("a", "a/b") { Deferred = true };
            var results = new List<AsyncResult<IList<FileSystemItem>>>();

            fs.GetDirectories("a", results.Add);
            // With Deferred set the callback has not run yet; only Pump delivers it.
            Assert.Empty(results);
            MemoryFileSystem.Pump();

            // Under Never the caller gets the back end's own list, not the cache's FileSystemList.
            Assert.IsNotType<FileSystemList<FileSystemItem>>(results.Single().Result);
            Assert.Equal("b", results.Single().Result.Single().Name);

            fs.Failure = new IOException("offline");
            fs.GetDirectories("other", results.Add);
            MemoryFileSystem.Pump();
            // The failure arrives through the callback's Error rather than being thrown; it is
            // results[1] because the first listing sits at index 0.
            Assert.IsType<IOException>(results[1].Error);
        }

        [Fact]
        public void SometimesHandsOutOneListPerFolderAtOnce()
        {
            var fs = new MemoryFileSystem("a", "a/b") { Deferred = true, CachePolicy = new FileSystemCachePolicy(TimeSpan.FromMinutes(1)) };
            IList<FileSystemItem> first = null, second = null, other = null;

            fs.GetDirectories("a", r => first = r.Result);
            // "a" and "/a/" are expected to name the same folder, so both callers get the same
            // list; "" is the root, a different folder.
            fs.GetDirectories("/a/", r => second = r.Result);
            fs.GetDirectories("", r => other = r.Result);

            Assert.IsType<FileSystemList<FileSystemItem>>(first);
            Assert.Same(first, second);
            Assert.NotSame(first, other);
            // The list is handed out before Pump, so it is still empty.
            Assert.Empty(first);
        }

        [Fact]
        public void SometimesAnnouncesTheListingWhenItArrives()
        {
            var fs = new MemoryFileSystem("a", "a/b", "a/c") { Deferred = true, CachePolicy = new FileSystemCachePolicy(TimeSpan.FromMinutes(1)) };
            IList<FileSystemItem> dirs = null;
            fs.GetDirectories("a", r => dirs = r.Result);
            // Subscribing after the list is handed out but before Pump shows that the arrival is
            // announced as a single Reset, not one Add per folder.
            var events = new List<NotifyCollectionChangedAction>();
            ((INotifyCollectionChanged)dirs).CollectionChanged += (s, e) => events.Add(e.Action);

            MemoryFileSystem.Pump();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal(2, dirs.Count);
            Assert.Equal("c", dirs[1].Name);
        }

        [Fact]
        public void SometimesKeepsTheLastListingWhenALaterOneFails()
        {
            // Without Deferred each callback runs before GetDirectories returns, so result can be
            // read straight away.
            var fs = new MemoryFileSystem("a", "a/b") { CachePolicy = new FileSystemCachePolicy(TimeSpan.FromMinutes(1)) };
            AsyncResult<IList<FileSystemItem>> result = null;
            fs.GetDirectories("a", r => result = r);
            Assert.Equal(1, result.Result.Count);

            fs.Failure = new IOException("offline");
            fs.GetDirectories("a", r => result = r);

            // The second query still reaches the back end, as DirectoryQueries shows, but its
            // failure is hidden and the earlier listing with b is kept.
            Assert.Null(result.Error);
            Assert.Equal("b", result.Result[0].Name);
            Assert.Equal(2, fs.DirectoryQueries);
        }

        [Fact]
        public void SometimesFoldersThatArriveLateShowInTheExplorersList()
        {
            // As the explorer does: folders in slot 0, files in slot 1, load, then show. Here the
            // files answer at once and the folders only after the list is shown.
            var fs = new MemoryFileSystem("a", "a/b", "a/x.txt") { Deferred = true, CachePolicy = new FileSystemCachePolicy(TimeSpan.FromMinutes(1)) };
            var items = new ConcatCollection<FileSystemItem>(false);
            fs.GetDirectories("a", r => items.InsertList(0, r.Result));
            // Deferred is turned off only for the files query, so the files answer at once while
            // the folders query stays pending until Pump.
            fs.Deferred = false;
            fs.GetFiles("a", r => items.InsertList(1, r.Result));
            var loaded = false;
            items.LoadAsync(r => loaded = true);
            Assert.True(loaded);
            // Loading finishes with only the file, because slot 0 is still the empty folders list.
            Assert.Equal(1, items.Count);
            Assert.Equal("x.txt", items[0].Name);

            var shown = new List<NotifyCollectionChangedAction>();
            items.CollectionChanged += (s, e) => shown.Add(e.Action);
            MemoryFileSystem.Pump();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, shown);
            Assert.Equal(2, items.Count);
            // Once the folders arrive, slot 0 comes before slot 1, so b precedes x.txt.
            Assert.Equal(new[] { "b", "x.txt" }, new[] { items[0].Name, items[1].Name });
        }

        #endregion

        #region Saved files

        [Fact]
        public void ADownloadIsSavedAndThenServedFromTheSavedCopy()
        {
            // A fresh name keeps saved copies from other runs or tests from answering this one.
            var name = "dl" + Guid.NewGuid().ToString("N");
            var fs = new MemoryFileSystem(name, name + "/a.txt");
            try
            {
                AsyncResult<Stream> first = null, second = null;
                fs.DownloadFile(name + "/a.txt", p => { }, r => first = r);
                Assert.Equal("body of " + name + "\\a.txt", Text(first.Result));

                // Changing the back end's body shows whether the second download is served from
                // the saved copy; the extra slashes in the path must still find that copy.
                fs.FileBodies[name + "\\a.txt"] = new byte[] { 65 };
                fs.DownloadFile("/" + name + "/a.txt/", p => { }, r => second = r);

                Assert.Equal(1, fs.Downloads);
                Assert.Equal("body of " + name + "\\a.txt", Text(second.Result));
            }
            finally { fs.Cache.ClearCache(); }
        }

        [Fact]
        public void AFailedDownloadIsNotSaved()
        {
            var name = "dl" + Guid.NewGuid().ToString("N");
            var fs = new MemoryFileSystem(name);
            try
            {
                AsyncResult<Stream> result = null;
                fs.DownloadFile(name + "/missing.txt", p => { }, r => result = r);
                Assert.IsType<FileNotFoundException>(result.Error);

                // Once the file exists the download succeeds and Downloads reaches 2, which shows
                // the failed attempt left nothing saved.
                fs.FileBodies[name + "\\missing.txt"] = new byte[] { 65 };
                fs.DownloadFile(name + "/missing.txt", p => { }, r => result = r);
                Assert.Equal("A", Text(result.Result));
                Assert.Equal(2, fs.Downloads);
            }
            finally { fs.Cache.ClearCache(); }
        }

        [Fact]
        public void WithoutSaveFilesEveryDownloadGoesToTheBackEnd()
        {
            var fs = new MemoryFileSystem("a/b.txt");
            // With SaveFiles off both downloads go to the back end and nothing is saved.
            fs.Cache.SaveFiles = false;
            AsyncResult<Stream> result = null;

            fs.DownloadFile("a/b.txt", p => { }, r => result = r);
            fs.DownloadFile("a/b.txt", p => { }, r => result = r);

            Assert.Equal(2, fs.Downloads);
            Assert.Equal("body of a\\b.txt", Text(result.Result));
        }

        [Fact]
        public void ASavedFileRoundTripsAndClearCacheRemovesIt()
        {
            var cache = new FileSystemCache();
            var path = "saved" + Guid.NewGuid().ToString("N") + "\\sub\\f.txt";
            AsyncResult saved = null;
            AsyncResponse<Stream> found = null;

            cache.TryGetSavedFileAsync(path, r => found = r);
            // Before anything is saved, the lookup reports Success false rather than an error.
            Assert.False(found.Success);

            cache.SaveFileAsync(path, new MemoryStream(new byte[] { 72, 105 }), r => saved = r);
            Assert.Null(saved.Error);
            cache.TryGetSavedFileAsync(path, r => found = r);
            Assert.True(found.Success);
            Assert.Equal("Hi", Text(found.Result));

            cache.ClearCache();
            cache.TryGetSavedFileAsync(path, r => found = r);
            Assert.False(found.Success);
        }

        [Fact]
        public void ASaveFailureIsReportedThroughTheCallback()
        {
            AsyncResult saved = null;
            new FileSystemCache().SaveFileAsync("bad" + Guid.NewGuid().ToString("N"), new UnreadableStream(), r => saved = r);

            // The read failure comes back through the callback's Error instead of escaping
            // SaveFileAsync.
            Assert.IsType<NotSupportedException>(saved.Error);
            new FileSystemCache().ClearCache();
        }

        class UnreadableStream : MemoryStream
        {
            /// <summary>
            /// Both Read overloads throw, so whichever one the copy uses fails.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override int Read(Span<byte> buffer) { throw new NotSupportedException(); }
        }

        #endregion
    }
}
