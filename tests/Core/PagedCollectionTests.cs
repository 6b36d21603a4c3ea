/*
 * Tests four list types used for explorer listings. PagedCollection fetches 45 items in pages of
 * 20 through a count delegate and a page delegate, ConcatCollection joins lists placed in numbered
 * slots, SequencialCollection grows by appended lists until Complete, and TransformedCollection
 * maps each item as it is read. The paging delegates answer inline while logging each requested
 * offset and each count read, so tests can assert exactly which pages were asked for and in what
 * order. Two tests go through deferred answers, a TransactionManager posting to the dispatcher and
 * a Deferred MemoryFileSystem, and call Pump to deliver them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;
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
    /// PagedCollection, built as the Picasa and YouTube providers build theirs: a count and pages
    /// of 20 asked through delegates.
    /// </summary>
    public class PagedCollectionTests
    {
        /// <summary>
        /// 45 items named f0 to f44 make pages at offsets 0, 20 and 40, the last holding only items
        /// 40 to 44.
        /// </summary>
        readonly List<FileSystemItem> _source = Enumerable.Range(0, 45).Select(i => (FileSystemItem)new FileSystemFile { Id = "f" + i, Name = "f" + i }).ToList();
        readonly List<int> _offsets = new List<int>();
        int _countReads;
        /// <summary>
        /// Setting one of these before a call makes the count or page delegate fail with that
        /// error.
        /// </summary>
        Exception _countError, _pageError;

        /// <summary>
        /// Each call builds a fresh collection, so nothing loaded is shared between calls. The
        /// delegates read the error fields at call time.
        /// </summary>
        PagedCollection Paged()
        {
            return new PagedCollection(20,
                completed =>
                {
                    _countReads++;
                    completed(_countError != null ? new AsyncResult<int>(_countError) : new AsyncResult<int>(_source.Count));
                },
                (offset, size, completed) =>
                {
                    _offsets.Add(offset);
                    if (_pageError != null) completed(new AsyncResult<IList<FileSystemItem>>(_pageError));
                    else completed(new AsyncResult<IList<FileSystemItem>>(_source.Skip(offset).Take(size).ToList()));
                });
        }

        [Fact]
        public void AnItemIsReadFromThePageHoldingIt()
        {
            var paged = Paged();

            Assert.Equal(20, paged.PageSize);
            // Item 44 lies on page 44 / 20 = 2, at offset 40, and item 5 on page 0, so those pages
            // are fetched in that order and no others.
            Assert.Equal(45, paged.Count);
            Assert.Equal("f44", paged[44].Id);
            Assert.Equal("f5", paged[5].Id);
            Assert.Equal(new[] { 40, 0 }, _offsets);
        }

        [Fact]
        public void PastTheEndOfAShortPageIsAnError()
        {
            AsyncResult<FileSystemItem> result = null;
            // Index 47 also maps to offset 40, but that page ends at item 44, so the error is
            // reported after the page is fetched.
            Paged().GetItemAsync(47, r => result = r);

            Assert.IsType<IndexOutOfRangeException>(result.Error);
            Assert.Equal(new[] { 40 }, _offsets);
        }

        [Fact]
        public void GetIndexOfAsyncSearchesPageAfterPage()
        {
            AsyncResult<int> found = null, missing = null;
            // The search scans page by page from the start: item 43 is found only after pages 0,
            // 20 and 40 have all been fetched.
            Paged().GetIndexOfAsync(_source[43], r => found = r);
            Assert.Equal(43, found.Result);
            Assert.Equal(new[] { 0, 20, 40 }, _offsets);

            Paged().GetIndexOfAsync(new FileSystemFile { Id = "none" }, r => missing = r);
            Assert.Equal(-1, missing.Result);

            _source.Clear();
            _offsets.Clear();
            // With an empty source the count is 0, so -1 comes back without any page being asked
            // for.
            Paged().GetIndexOfAsync(new FileSystemFile { Id = "none" }, r => missing = r);
            Assert.Equal(-1, missing.Result);
            Assert.Empty(_offsets);
        }

        [Fact]
        public void GetIndexOfAsyncReportsErrors()
        {
            AsyncResult<int> result = null;
            _pageError = new TimeoutException();
            // A failing page ends the search with that page's error.
            Paged().GetIndexOfAsync(_source[3], r => result = r);
            Assert.IsType<TimeoutException>(result.Error);

            _countError = new UnauthorizedAccessException();
            // Once the count fails, its error is reported instead, even though pages would fail
            // too.
            Paged().GetIndexOfAsync(_source[3], r => result = r);
            Assert.IsType<UnauthorizedAccessException>(result.Error);
        }

        [Fact]
        public void LoadAsyncReadsTheCountThenTheFirstPage()
        {
            AsyncResult result = null;
            // Loading reads the count once and then fetches only the first page.
            Paged().LoadAsync(r => result = r);

            Assert.Null(result.Error);
            Assert.Equal(1, _countReads);
            Assert.Equal(new[] { 0 }, _offsets);
        }

        [Fact]
        public void LoadAsyncReportsTheFirstError()
        {
            AsyncResult result = null;
            _countError = new UnauthorizedAccessException();
            _pageError = new TimeoutException();
            // A failing count stops the load before any page is asked for; with the count fixed,
            // the page error is reported next.
            Paged().LoadAsync(r => result = r);
            Assert.IsType<UnauthorizedAccessException>(result.Error);
            Assert.Empty(_offsets);

            _countError = null;
            Paged().LoadAsync(r => result = r);
            Assert.IsType<TimeoutException>(result.Error);
        }

        [Fact]
        public void AFailedPageLeavesItsItemsEmpty()
        {
            _pageError = new TimeoutException();
            var paged = Paged();

            Assert.Equal(45, paged.Count);
            // The count still reads 45, but an item on a failed page reads as null instead of
            // throwing.
            Assert.Null(paged[3]);
        }

        #region Pages through the transaction manager

        readonly TransactionManager _manager = new TransactionManager();
        int _pageRuns;

        /// <summary>
        /// Runs once per distinct (offset, size) request and answers through the dispatcher, so
        /// results arrive only when Pump runs.
        /// </summary>
        void PageQuery(int offset, int size, Transaction<IList<FileSystemItem>> transaction)
        {
            _pageRuns++;
            Dispatcher.CurrentDispatcher.BeginInvoke(() => transaction.End(_source.Skip(offset).Take(size).ToList()));
        }

        [Fact]
        public void EachPageOfAProvidersListingIsItsOwnRequest()
        {
            // As the providers do: each page is a cached query of (offset, size), answered later.
            var paged = new PagedCollection(20,
                completed => completed(new AsyncResult<int>(_source.Count)),
                (offset, size, completed) => _manager.ExecuteTransaction<int, int, IList<FileSystemItem>>(PageQuery, offset, size, completed));
            var replaced = new List<int>();
            paged.CollectionChanged += (s, e) => replaced.Add(e.NewStartingIndex);

            // Before Pump every read is null. Reading index 1 while page 0 is still pending adds
            // no third run, as the run count of 2 below shows.
            Assert.Null(paged[0]);
            Assert.Null(paged[25]);
            Assert.Null(paged[1]);
            MemoryFileSystem.Pump();

            // On delivery each index that was read gets its own change event, and page 0's indexes
            // come before page 20's.
            Assert.Equal(new[] { 0, 1, 25 }, replaced);
            Assert.Equal(2, _pageRuns);
            Assert.Equal("f0", paged[0].Id);
            Assert.Equal("f25", paged[25].Id);
            // f2 was never read, but it sits on the already loaded page 0, so the run count stays
            // at 2.
            Assert.Equal("f2", paged[2].Id);
            Assert.Equal(2, _pageRuns);
        }

        #endregion
    }

    public class ConcatCollectionTests
    {
        static List<string> L(params string[] items) { return items.ToList(); }

        [Fact]
        public void ListsAreJoinedInSlotOrderWithGaps()
        {
            var concat = new ConcatCollection<string>(false);
            // Slot 2 is filled before slot 0, yet items come out in slot order, and the empty slot
            // 1 adds nothing.
            concat.InsertList(2, L("c"));
            concat.InsertList(0, L("a", "b"));

            Assert.Equal(2, concat.ListsCount);
            Assert.Equal(3, concat.Count);
            Assert.Equal("c", concat[2]);
            Assert.Equal("b", concat[1]);
            Assert.Equal(2, concat.IndexOf("c"));
            Assert.Equal(-1, concat.IndexOf("z"));
            var seen = new List<string>();
            foreach (var item in (IEnumerable<string>)concat) seen.Add(item);
            Assert.Equal(new[] { "a", "b", "c" }, seen);
        }

        [Fact]
        public void AnEmptyJoinHasNothing()
        {
            var concat = new ConcatCollection<string>(false);

            Assert.Equal(0, concat.Count);
            Assert.Equal(-1, concat.IndexOf("a"));
            // With no lists, reading index 0 throws IndexOutOfRangeException, unlike
            // SequencialCollection, which gives null past its end.
            Assert.Throws<IndexOutOfRangeException>(() => concat[0]);
        }

        [Fact]
        public void InsertingResetsOnlyWhenSomethingChanges()
        {
            var concat = new ConcatCollection<string>(false);
            var resets = 0;
            concat.CollectionChanged += (s, e) => resets++;

            // An empty list into an empty slot changes nothing, so no event fires. Putting an
            // empty list into slot 0 after "a" replaces "a" and does fire an event, leaving the
            // count at 0.
            concat.InsertList(0, L());
            Assert.Equal(0, resets);
            concat.InsertList(0, L("a"));
            Assert.Equal(1, resets);
            concat.InsertList(0, L());
            Assert.Equal(2, resets);
            Assert.Equal(0, concat.Count);

            concat.RemoveAllLists();
            Assert.Equal(3, resets);
            Assert.Equal(0, concat.ListsCount);
        }

        [Fact]
        public void AnInnerReplaceIsMovedByTheListsBeforeIt()
        {
            var concat = new ConcatCollection<string>(false);
            var inner = new System.Collections.ObjectModel.ObservableCollection<string> { "x", "y" };
            concat.InsertList(0, L("a", "b", "c"));
            concat.InsertList(2, inner);
            var events = new List<NotifyCollectionChangedEventArgs>();
            concat.CollectionChanged += (s, e) => events.Add(e);

            // inner sits after the three items of slot 0, so its index 1 is reported at 3 + 1 = 4,
            // with both the new and the old item.
            inner[1] = "Y";

            Assert.Equal(4, events.Single().NewStartingIndex);
            Assert.Equal("Y", events.Single().NewItems[0]);
            Assert.Equal("y", events.Single().OldItems[0]);
        }

        [Fact]
        public void AnInnerAddOrRemoveIsNotSupported()
        {
            var concat = new ConcatCollection<string>(false);
            var inner = new System.Collections.ObjectModel.ObservableCollection<string> { "x" };
            concat.InsertList(0, inner);

            // The NotSupportedException surfaces through the inner collection's own Add and
            // RemoveAt calls.
            Assert.Throws<NotSupportedException>(() => inner.Add("y"));
            Assert.Throws<NotSupportedException>(() => inner.RemoveAt(0));
        }

        [Fact]
        public void AReplacedOrRemovedListIsNoLongerHeard()
        {
            var concat = new ConcatCollection<string>(false);
            var first = new System.Collections.ObjectModel.ObservableCollection<string> { "x" };
            var second = new System.Collections.ObjectModel.ObservableCollection<string> { "y" };
            concat.InsertList(0, first);
            concat.InsertList(0, second);
            var events = 0;
            concat.CollectionChanged += (s, e) => events++;

            // first was replaced in slot 0 by second, so its change raises nothing. RemoveAllLists
            // raises one event, and after that second's change raises nothing either.
            first[0] = "x2";
            Assert.Equal(0, events);
            concat.RemoveAllLists();
            second[0] = "y2";
            Assert.Equal(1, events);
        }

        [Fact]
        public void LoadAsyncWithNoListsCompletes()
        {
            AsyncResult result = null;
            new ConcatCollection<string>(false).LoadAsync(r => result = r);

            Assert.NotNull(result);
            Assert.Null(result.Error);
        }

        [Fact]
        public void LoadAsyncWaitsForEveryAsyncList()
        {
            var concat = new ConcatCollection<string>(false);
            var slow = new SequencialCollection<string>();
            concat.InsertList(0, L("a"));
            concat.InsertList(1, slow);
            var loads = 0;

            // The plain list needs no loading, but the load waits for the SequencialCollection in
            // slot 1 and completes exactly once, when that collection completes.
            concat.LoadAsync(r => loads++);
            Assert.Equal(0, loads);
            slow.Append(L("b"));
            slow.Complete();

            Assert.Equal(1, loads);
            Assert.Equal("b", concat[1]);
        }

        [Fact]
        public void TheExplorersLoadCompletesWhenBothListingsFail()
        {
            // As the explorer does: folders in slot 0, files in slot 1, then load; a failed
            // listing inserts nothing.
            var fs = new MemoryFileSystem("a") { Deferred = true, Failure = new TimeoutException() };
            var items = new ConcatCollection<FileSystemItem>(false);
            var errors = new List<Exception>();
            var pendings = 2;
            AsyncResult loaded = null;
            Action<AsyncResult<IList<FileSystemItem>>, int> got = (r, slot) =>
            {
                if (r.Error == null) items.InsertList(slot, r.Result);
                else errors.Add(r.Error);
                // The load starts once both answers are in, whatever their outcome; with both
                // listings failed no list was inserted and the load still completes.
                if (--pendings == 0) items.LoadAsync(l => loaded = l);
            };

            fs.GetDirectories("a", r => got(r, 0));
            fs.GetFiles("a", r => got(r, 1));
            // Deferred queued both failures on the dispatcher, and Pump delivers them.
            MemoryFileSystem.Pump();

            Assert.Equal(2, errors.Count);
            Assert.NotNull(loaded);
        }
    }

    public class SequencialCollectionTests
    {
        [Fact]
        public void AppendedListsFormOneSequence()
        {
            var seq = new SequencialCollection<string>();
            var resets = 0;
            // Each Append raises a Reset, counted here.
            seq.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) resets++; };

            seq.Append(new List<string> { "a", "b", "c" });
            seq.Append(new List<string> { "d", "e", "f", "g" });

            Assert.Equal(2, resets);
            Assert.Equal(7, seq.Count);
            // Index 5 falls past the first list's 3 items, at position 5 - 3 = 2 of the second
            // list, which is "f".
            Assert.Equal("f", seq[5]);
            Assert.Equal(5, seq.IndexOf("f"));
            Assert.Equal(-1, seq.IndexOf("z"));
        }

        [Fact]
        public void PastTheEndIsAnError()
        {
            var seq = new SequencialCollection<string>();
            seq.Append(new List<string> { "a" });
            AsyncResult<string> result = null;

            // Past the end, the async read reports IndexOutOfRangeException while the indexer
            // gives null.
            seq.GetItemAsync(1, r => result = r);

            Assert.IsType<IndexOutOfRangeException>(result.Error);
            Assert.Null(seq[1]);
        }

        [Fact]
        public void LoadAsyncWaitsForComplete()
        {
            var seq = new SequencialCollection<string>();
            var loads = new List<string>();
            // Loads requested before Complete wait. Complete runs them in order, and the exception
            // from the first neither stops the second nor escapes Complete. A load requested
            // afterwards runs at once.
            seq.LoadAsync(r => { loads.Add("first"); throw new InvalidOperationException(); });
            seq.LoadAsync(r => loads.Add("second"));
            Assert.Empty(loads);

            seq.Complete();
            seq.LoadAsync(r => loads.Add("after"));

            Assert.Equal(new[] { "first", "second", "after" }, loads);
        }

        [Fact]
        public void GetIndexOfAsyncAnswersAtOnce()
        {
            var seq = new SequencialCollection<string>();
            seq.Append(new List<string> { "a", "b" });
            AsyncResult<int> result = null;

            // The result is available at once, before Complete has been called.
            seq.GetIndexOfAsync("b", r => result = r);

            Assert.Equal(1, result.Result);
        }
    }

    public class TransformedCollectionTests
    {
        /// <summary>
        /// Shows items by name, as the explorer shows view models of items.
        /// </summary>
        class Names : TransformedCollection<FileSystemItem, string>
        {
            public Names(IList<FileSystemItem> inner) : base(inner) { }
            protected override string Transform(FileSystemItem item) { return item.Name; }
            /// <summary>
            /// The reverse mapping builds a file with only Id set.
            /// </summary>
            protected override FileSystemItem TransformBack(string item) { return new FileSystemFile { Id = item }; }
        }

        static FileSystemItem F(string name) { return new FileSystemFile { Id = name, Name = name }; }

        [Fact]
        public void ItemsAreTransformedOnEveryRead()
        {
            var inner = new List<FileSystemItem> { F("a"), F("b") };
            var names = new Names(inner);

            Assert.Equal(2, names.Count);
            Assert.Equal("b", names[1]);
            Assert.Equal(1, names.IndexOf("b"));
            // Renaming the inner item shows on the next read, so no transformed copy is kept.
            inner[1].Name = "B";
            Assert.Equal("B", names[1]);
        }

        [Fact]
        public void EnumeratingGivesEveryItemTransformed()
        {
            IEnumerable<string> names = new Names(new List<FileSystemItem> { F("a"), F("b") });

            Assert.Equal(new[] { "a", "b" }, names.Select(n => n));
        }

        [Fact]
        public void ChangesAndLoadingArePassedThrough()
        {
            var seq = new SequencialCollection<FileSystemItem>();
            var names = new Names(seq);
            var events = 0;
            var loaded = 0;
            names.CollectionChanged += (s, e) => events++;

            // The load waits on the inner SequencialCollection, and its Append is passed on as one
            // change event.
            names.LoadAsync(r => loaded++);
            seq.Append(new List<FileSystemItem> { F("a") });
            Assert.Equal(1, events);
            Assert.Equal(0, loaded);
            seq.Complete();

            Assert.Equal(1, loaded);
            Assert.Equal("a", names[0]);

            // Over a plain list the load completes at once.
            new Names(new List<FileSystemItem>()).LoadAsync(r => loaded++);
            Assert.Equal(2, loaded);
        }
    }
}
