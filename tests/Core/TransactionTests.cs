/*
 * Drives a TransactionManager through fake actions that only count their runs and keep their
 * Transaction, so each test decides when and how a run ends by calling End itself. The tests pin
 * down how a transaction is named, ended and reports progress. They also cover how equal requests
 * share one running transaction while different actions or parameters get their own, and how a
 * successful cached result is replayed while failures are not. They check how RemoveTransaction
 * forgets kept results. The last tests go through MemoryFileSystem, whose Deferred answers wait
 * until Pump runs, to show the same rules on listings, uploads and new folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.Core
{
    /// <summary>
    /// Transaction and TransactionManager: equal requests share one run, different ones are kept
    /// apart, results are kept only for cached requests that succeeded, and remove drops them.
    /// </summary>
    public class TransactionTests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so every test gets a fresh manager
        /// and no kept result leaks between tests.
        /// </summary>
        readonly TransactionManager _manager = new TransactionManager();
        /// <summary>
        /// Every transaction handed to a fake action, in the order the actions ran; tests end them
        /// by index.
        /// </summary>
        readonly List<Transaction<string>> _running = new List<Transaction<string>>();
        /// <summary>
        /// Counts how many times any fake action body actually ran, which tells a joined or
        /// replayed request from a new run.
        /// </summary>
        int _runs;

        /// <summary>
        /// The Description attribute supplies this action's transaction name. The action records
        /// itself and leaves the transaction open until a test ends it.
        /// </summary>
        [Description("Reading a folder")]
        void Listing(string path, Transaction<string> t) { _runs++; _running.Add(t); }

        void Plain(Transaction<string> t) { _runs++; _running.Add(t); }

        void Two(string a, int b, Transaction<string> t) { _runs++; _running.Add(t); }

        void Three(string a, int b, int c, Transaction<string> t) { _runs++; _running.Add(t); }

        /// <summary>
        /// Ends the transaction before returning, so the answer is given synchronously inside
        /// ExecuteTransaction.
        /// </summary>
        void AtOnce(string path, Transaction<string> t) { _runs++; t.End("now " + path); }

        /// <summary>
        /// Throws before ending, so the exception leaves ExecuteTransaction and no callback runs.
        /// </summary>
        void Throws(string path, Transaction<string> t) { _runs++; throw new InvalidOperationException("boom"); }

        /// <summary>
        /// Builds a completion callback that appends every result to one list, so the order of
        /// answers can be checked.
        /// </summary>
        static Action<AsyncResult<string>> Into(List<AsyncResult<string>> results)
        {
            return r => results.Add(r);
        }

        #region Transaction

        /// <summary>
        /// A method without a Description attribute is named after the method itself, and
        /// Parameters holds the single argument that was passed.
        /// </summary>
        [Fact]
        public void NameComesFromTheDescriptionOrTheMethodName()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _manager.ExecuteTransaction<string>(Plain, r => { });

            Assert.Equal("Reading a folder", _running[0].Name);
            Assert.Equal("Plain", _running[1].Name);
            Assert.Equal("a", _running[0].Parameters);
        }

        [Fact]
        public void EndKeepsTimeAndResult()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            var t = _running[0];
            Assert.Null(t.Duration);
            Assert.Null(t.Result);

            t.End("done");

            Assert.NotNull(t.EndTime);
            Assert.True(t.Duration >= TimeSpan.Zero);
            Assert.Equal("done", t.Result.Result);
        }

        /// <summary>
        /// End also takes a function whose value becomes the result, or an exception that reaches
        /// the caller as the result's Error.
        /// </summary>
        [Fact]
        public void EndWithAFunctionOrAnError()
        {
            var results = new List<AsyncResult<string>>();
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results));
            _manager.ExecuteTransaction<string, string>(Listing, "b", Into(results));

            _running[0].End(() => "computed");
            _running[1].End(new IOException("lost"));

            Assert.Equal("computed", results[0].Result);
            Assert.IsType<IOException>(results[1].Error);
        }

        /// <summary>
        /// EndTime is announced before Result, yet Result is already set when EndTime is announced,
        /// so a listener on either sees the final value.
        /// </summary>
        [Fact]
        public void TheResultIsSetWhenTheEndIsAnnounced()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            var t = _running[0];
            var seen = new List<string>();
            t.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Result" || e.PropertyName == "EndTime")
                    seen.Add(e.PropertyName + "=" + (t.Result == null ? "null" : t.Result.Result));
            };

            t.End("done");

            Assert.Equal(new[] { "EndTime=done", "Result=done" }, seen);
        }

        /// <summary>
        /// ReportsProgress is false before any progress is reported. The progress callback given to
        /// ExecuteTransaction receives only the 40 reported before End, and the 90 sent after End
        /// never reaches it.
        /// </summary>
        [Fact]
        public void ProgressReachesTheListenersUntilTheEnd()
        {
            var progress = new List<double>();
            var events = 0;
            _manager.ExecuteTransaction<string, string>(Listing, "a", progress.Add, r => { });
            var t = _running[0];
            t.ProgressChanged += (s, e) => events++;
            Assert.False(t.ReportsProgress);

            t.UpdateProgress(40);
            t.End("done");
            t.UpdateProgress(90);

            Assert.True(t.ReportsProgress);
            Assert.Equal(new double[] { 40 }, progress);
            Assert.Equal(2, events);
        }

        #endregion

        #region Sharing

        /// <summary>
        /// A second equal request made while the first runs is attached to it instead of starting
        /// again, so one End answers both callers with the same result.
        /// </summary>
        [Fact]
        public void EqualRequestsWhileRunningShareOneRun()
        {
            var results = new List<AsyncResult<string>>();
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results));
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results));

            Assert.Equal(1, _runs);
            Assert.Single(_manager.Transactions);

            _running[0].End("listing of a");

            Assert.Equal(new[] { "listing of a", "listing of a" }, results.Select(r => r.Result));
        }

        [Fact]
        public void EqualRequestsWithoutParametersShareOneRun()
        {
            var results = new List<AsyncResult<string>>();
            _manager.ExecuteTransaction<string>(Plain, Into(results));
            _manager.ExecuteTransaction<string>(Plain, Into(results));
            _running[0].End("token");

            Assert.Equal(1, _runs);
            Assert.Equal(2, results.Count(r => r.Result == "token"));
        }

        /// <summary>
        /// Answers arrive in the order the runs end, not the order the requests were made.
        /// </summary>
        [Fact]
        public void DifferentParametersAreKeptApart()
        {
            var results = new List<AsyncResult<string>>();
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results));
            _manager.ExecuteTransaction<string, string>(Listing, "b", Into(results));

            Assert.Equal(2, _runs);
            _running[1].End("listing of b");
            _running[0].End("listing of a");

            Assert.Equal(new[] { "listing of b", "listing of a" }, results.Select(r => r.Result));
        }

        /// <summary>
        /// Two with 1 and 21, and Three with 20,1 and 20,21, differ only in a later argument. That
        /// makes four distinct requests and four runs; only the repeated Three with album, 20, 21
        /// joins a running one.
        /// </summary>
        [Fact]
        public void DifferentSecondOrThirdParametersAreKeptApart()
        {
            _manager.ExecuteTransaction<string, int, string>(Two, "album", 1, r => { });
            _manager.ExecuteTransaction<string, int, string>(Two, "album", 21, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "album", 20, 1, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "album", 20, 21, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "album", 20, 21, r => { });

            Assert.Equal(4, _runs);
        }

        /// <summary>
        /// Both actions answer a list of items for the same folder, yet each runs on its own and
        /// answers its own kind of item: the folder "inner" for one and the file "a.txt" for the
        /// other.
        /// </summary>
        [Fact]
        public void DifferentActionsWithTheSameResultTypeAreKeptApart()
        {
            var fs = new MemoryFileSystem("docs", "docs/inner", "docs/a.txt") { Deferred = true };
            IList<FileSystemItem> dirs = null, files = null;

            fs.GetDirectories("docs", r => dirs = r.Result);
            fs.GetFiles("docs", r => files = r.Result);
            MemoryFileSystem.Pump();

            Assert.Equal(new[] { "inner" }, dirs.Select(i => i.Name));
            Assert.Equal(new[] { "a.txt" }, files.Select(i => i.Name));
        }

        /// <summary>
        /// "a" and "/b/" name different folders, so two file queries are made and each caller gets
        /// only its own folder's file.
        /// </summary>
        [Fact]
        public void AProviderListsEachFolderOnItsOwn()
        {
            var fs = new MemoryFileSystem("a", "b", "a/one.txt", "b/two.txt") { Deferred = true };
            IList<FileSystemItem> inA = null, inB = null;

            fs.GetFiles("a", r => inA = r.Result);
            fs.GetFiles("/b/", r => inB = r.Result);
            MemoryFileSystem.Pump();

            Assert.Equal(2, fs.FileQueries);
            Assert.Equal("one.txt", inA.Single().Name);
            Assert.Equal("two.txt", inB.Single().Name);
        }

        #endregion

        #region Cache

        /// <summary>
        /// After a cached request succeeds, an equal one is answered from the kept result before
        /// ExecuteTransaction returns. The action does not run again, and no transaction is listed.
        /// </summary>
        [Fact]
        public void ACachedSuccessIsReplayedWithoutRunning()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _running[0].End("listing of a");

            AsyncResult<string> replay = null;
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => replay = r);

            Assert.Equal(1, _runs);
            Assert.Equal("listing of a", replay.Result);
            Assert.Empty(_manager.Transactions);
        }

        /// <summary>
        /// The kept result for "a" is not given to "c", which runs and stays open, so its callback
        /// has not been called yet.
        /// </summary>
        [Fact]
        public void ACachedResultIsNotGivenToAnotherParameter()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _running[0].End("listing of a");

            AsyncResult<string> other = null;
            _manager.ExecuteTransaction<string, string>(Listing, "c", r => other = r);

            Assert.Equal(2, _runs);
            Assert.Null(other);
        }

        /// <summary>
        /// A cancellation ends the run with an error, so nothing is kept. The next equal request
        /// runs again and waits for its own End.
        /// </summary>
        [Fact]
        public void AFailedOrCancelledRequestIsNotKept()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _running[0].End(new OperationCanceledException());

            AsyncResult<string> again = null;
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => again = r);

            Assert.Equal(2, _runs);
            Assert.Null(again);
            _running[1].End("listing of a");
            Assert.Equal("listing of a", again.Result);
        }

        /// <summary>
        /// With the cache flag false, each request runs and is listed on its own, and each caller
        /// gets its own run's answer. A later equal request runs a third time instead of being
        /// replayed.
        /// </summary>
        [Fact]
        public void NonCachedRequestsNeverJoinNorReplay()
        {
            var results = new List<AsyncResult<string>>();
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results), false);
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results), false);

            Assert.Equal(2, _runs);
            Assert.Equal(2, _manager.Transactions.Count);

            _running[0].End("first");
            _running[1].End("second");
            _manager.ExecuteTransaction<string, string>(Listing, "a", Into(results), false);

            Assert.Equal(3, _runs);
            Assert.Equal(new[] { "first", "second" }, results.Select(r => r.Result));
        }

        /// <summary>
        /// A cached request does not attach to a running non-cached one; it starts its own run.
        /// </summary>
        [Fact]
        public void ACachedRequestDoesNotJoinARunningNonCachedOne()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { }, false);
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { }, true);

            Assert.Equal(2, _runs);
        }

        /// <summary>
        /// An action that ends at once never appears in Transactions, whose CollectionChanged is
        /// never raised. Its answer is not kept either, so the equal second request runs again.
        /// </summary>
        [Fact]
        public void ASynchronousAnswerIsNeitherListedNorKept()
        {
            var results = new List<AsyncResult<string>>();
            var added = 0;
            _manager.Transactions.CollectionChanged += (s, e) => added++;

            _manager.ExecuteTransaction<string, string>(AtOnce, "a", Into(results));
            _manager.ExecuteTransaction<string, string>(AtOnce, "a", Into(results));

            Assert.Equal(2, _runs);
            Assert.Equal(0, added);
            Assert.Equal(2, results.Count(r => r.Result == "now a"));
        }

        /// <summary>
        /// The exception reaches the caller, no callback is made, and nothing is listed or kept, so
        /// the second attempt runs and throws again.
        /// </summary>
        [Fact]
        public void AThrowingActionIsDroppedAndRethrown()
        {
            var called = false;
            Assert.Throws<InvalidOperationException>(() => _manager.ExecuteTransaction<string, string>(Throws, "a", r => called = true));
            Assert.Throws<InvalidOperationException>(() => _manager.ExecuteTransaction<string, string>(Throws, "a", r => called = true));

            Assert.Equal(2, _runs);
            Assert.False(called);
            Assert.Empty(_manager.Transactions);
        }

        /// <summary>
        /// A transaction leaves Transactions when it ends, whether it ends with a result or with an
        /// error.
        /// </summary>
        [Fact]
        public void TransactionsListsWhatIsRunning()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _manager.ExecuteTransaction<string, string>(Listing, "b", r => { }, false);
            Assert.Equal(2, _manager.Transactions.Count);

            _running[0].End("x");
            Assert.Same(_running[1], _manager.Transactions.Single());
            _running[1].End(new Exception());
            Assert.Empty(_manager.Transactions);
        }

        #endregion

        #region Remove

        /// <summary>
        /// For an action without parameters, RemoveTransaction forgets the kept result, so the next
        /// request runs again and gets the new value.
        /// </summary>
        [Fact]
        public void RemoveDropsAKeptResultOfThatAction()
        {
            _manager.ExecuteTransaction<string>(Plain, r => { });
            _running[0].End("old");
            _manager.RemoveTransaction<string>(Plain);

            AsyncResult<string> fresh = null;
            _manager.ExecuteTransaction<string>(Plain, r => fresh = r);
            _running[1].End("new");

            Assert.Equal(2, _runs);
            Assert.Equal("new", fresh.Result);
        }

        /// <summary>
        /// The predicate picks which kept parameters to forget. "a" runs again while "b" is
        /// replayed, giving two first runs plus one rerun, three in all.
        /// </summary>
        [Fact]
        public void RemoveWithAPredicateDropsOnlyTheMatchingParameters()
        {
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _manager.ExecuteTransaction<string, string>(Listing, "b", r => { });
            _running[0].End("a");
            _running[1].End("b");

            _manager.RemoveTransaction<string, string>(Listing, p => p == "a");
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => { });
            _manager.ExecuteTransaction<string, string>(Listing, "b", r => { });

            Assert.Equal(3, _runs);
        }

        /// <summary>
        /// Each parameter has its own predicate, and a kept result is dropped only when all of them
        /// match. The album runs of Two and Three are forgotten and rerun, while Three with "other"
        /// is replayed: 3 first runs plus 2 reruns make 5.
        /// </summary>
        [Fact]
        public void RemoveWithTwoOrThreePredicates()
        {
            _manager.ExecuteTransaction<string, int, string>(Two, "album", 1, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "album", 20, 1, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "other", 20, 1, r => { });
            foreach (var t in _running.ToList()) t.End("page");

            _manager.RemoveTransaction<string, int, string>(Two, a => a == "album", b => true);
            _manager.RemoveTransaction<string, int, int, string>(Three, a => a == "album", b => true, c => true);
            _manager.ExecuteTransaction<string, int, string>(Two, "album", 1, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "album", 20, 1, r => { });
            _manager.ExecuteTransaction<string, int, int, string>(Three, "other", 20, 1, r => { });

            Assert.Equal(5, _runs);
        }

        /// <summary>
        /// Removing a running request does not cut off its callers. The late End still answers
        /// them, and the transaction then leaves Transactions.
        /// </summary>
        [Fact]
        public void ARemovedRunningRequestStillAnswersItsCallers()
        {
            AsyncResult<string> result = null;
            _manager.ExecuteTransaction<string, string>(Listing, "a", r => result = r);
            _manager.RemoveTransaction<string, string>(Listing, p => true);
            _running[0].End("late");

            Assert.Equal("late", result.Result);
            Assert.Empty(_manager.Transactions);
        }

        /// <summary>
        /// Refreshing folder a drops only a's kept listing. Folder a is read again and finds the
        /// file added meanwhile, while b is still replayed, so the three file queries are a, b and
        /// a again, with one ContentChanged raised for a.
        /// </summary>
        [Fact]
        public void RefreshMakesAProviderReadTheFolderAgain()
        {
            var fs = new MemoryFileSystem("a", "b", "a/one.txt") { Deferred = true };
            var changes = new List<string>();
            fs.DirectoryChanged += (s, e) => changes.Add(e.Action + ":" + e.FullPath);
            IList<FileSystemItem> files = null;
            fs.GetFiles("a", r => files = r.Result);
            fs.GetFiles("b", r => { });
            MemoryFileSystem.Pump();

            // The new body adds a file to the folder's contents but not to the listing already
            // kept for it.
            fs.FileBodies["a\\two.txt"] = new byte[0];
            // Answered at once from the kept listing without Pump, so it still holds only one
            // file.
            fs.GetFiles("a", r => files = r.Result);
            Assert.Single(files);

            // The path is passed with separators around it, and the change event reports it
            // normalized as "a".
            fs.Refresh("/a/", false, true);
            fs.GetFiles("a", r => files = r.Result);
            fs.GetFiles("b", r => { });
            MemoryFileSystem.Pump();

            Assert.Equal(new[] { "ContentChanged:a" }, changes);
            Assert.Equal(new[] { "one.txt", "two.txt" }, files.Select(f => f.Name));
            Assert.Equal(3, fs.FileQueries);
        }

        #endregion

        #region Through FileSystemAsync

        /// <summary>
        /// Without Deferred the provider answers during the call, so the files are already there
        /// and nothing is left in Transactions.
        /// </summary>
        [Fact]
        public void AFileSystemHasATransactionManagerOfItsOwn()
        {
            var fs = new MemoryFileSystem("a", "a/one.txt");
            IList<FileSystemItem> files = null;

            fs.GetFiles("a", r => files = r.Result);

            Assert.NotNull(fs.TransactionManager);
            Assert.Empty(fs.Transactions);
            Assert.Equal("one.txt", files.Single().Name);
        }

        /// <summary>
        /// Two uploads into one folder run side by side as two listed transactions. After Pump each
        /// caller gets its own item, and the second body is stored under its normalized path. Each
        /// upload reports 50 once, and the list is empty again.
        /// </summary>
        [Fact]
        public void TwoUploadsRunOnTheirOwn()
        {
            var fs = new MemoryFileSystem("up") { Deferred = true };
            var done = new List<AsyncResult<FileSystemItem>>();
            var progress = new List<double>();

            fs.UploadFile("up", new FileSystemFile { Name = "x.txt" }, new byte[] { 1 }, progress.Add, done.Add);
            fs.UploadFile("up", new FileSystemFile { Name = "y.txt" }, new byte[] { 2 }, progress.Add, done.Add);
            Assert.Equal(2, fs.Transactions.Count);
            MemoryFileSystem.Pump();

            Assert.Equal(2, fs.Uploads);
            Assert.Equal(new[] { "x.txt", "y.txt" }, done.Select(r => r.Result.Name));
            Assert.Equal(new byte[] { 2 }, fs.FileBodies["up\\y.txt"]);
            Assert.Equal(new double[] { 50, 50 }, progress);
            Assert.Empty(fs.Transactions);
        }

        [Fact]
        public void TwoNewFoldersInOneFolderAreBothCreated()
        {
            var fs = new MemoryFileSystem("docs") { Deferred = true };
            var done = new List<AsyncResult<FileSystemItem>>();

            // New items have no Id yet, so they are equal to each other: only the cache flag
            // keeps these two state-changing requests apart.
            fs.CreateDirectory("docs", new FileSystemDirectory { Name = "one" }, false, done.Add);
            fs.CreateDirectory("docs", new FileSystemDirectory { Name = "two" }, false, done.Add);
            MemoryFileSystem.Pump();

            // Both folders are created and answered in the order they were requested.
            Assert.Equal(new[] { "one", "two" }, done.Select(r => r.Result.Name));
            Assert.Contains("docs\\two", fs.Folders);
        }

        #endregion
    }
}
