/*
 * Tests the read-only lists that fetch items on demand: VirtualizingCollection with and without
 * its cache, ConvertCollection, FileSystemList and AsyncCollection, plus the bounded HardStack.
 * Two test subclasses stand in for a data source. CountingCollection counts how often the base
 * class asks for an item or the count. LateCollection holds its asynchronous answers until Flush,
 * so a test can see what the list returns before an answer arrives and which change event the
 * answer raises. Change events raised through the subclasses show which cached values each kind of
 * change drops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Obvovia.Phone;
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
    /// A list read through GetItem/GetCount/GetIndexOf that counts how often each is asked.
    /// </summary>
    class CountingCollection : VirtualizingCollection<string>
    {
        /// <summary>
        /// The source data; tests change it behind the collection's back to see whether a cached
        /// value is still returned.
        /// </summary>
        public List<string> Items = new List<string>();
        /// <summary>
        /// Calls of GetItem and GetCount, which tell cached reads from fresh ones. GetIndexOf is
        /// not counted.
        /// </summary>
        public int ItemReads, CountReads;

        public CountingCollection(bool useCache) : base(useCache) { }

        protected override string GetItem(int index) { ItemReads++; return Items[index]; }
        protected override int GetCount() { CountReads++; return Items.Count; }
        protected override int GetIndexOf(string item) { return Items.IndexOf(item); }

        /// <summary>
        /// Lets a test raise a change event, as a real source would after changing Items.
        /// </summary>
        public void Raise(NotifyCollectionChangedEventArgs e) { RaiseCollectionChanged(e); }
    }

    /// <summary>
    /// An AsyncCollection whose answers come at once, or, with Late on, when Flush runs.
    /// </summary>
    class LateCollection : AsyncCollection<string>
    {
        public List<string> Items = new List<string>();
        /// <summary>
        /// When true, answers wait in the queue until Flush; when false they are given during the
        /// call.
        /// </summary>
        public bool Late;
        /// <summary>
        /// When set, every answer is an error result carrying this exception instead of a value.
        /// </summary>
        public Exception Error;
        readonly Queue<Action> _pending = new Queue<Action>();

        public LateCollection(bool useCache) : base(useCache) { }

        /// <summary>
        /// The answer is a closure, so the value is read when it is delivered, not when it is asked
        /// for, and a late answer sees Items as they are at Flush.
        /// </summary>
        void Answer<T>(Action<AsyncResult<T>> completed, Func<T> result)
        {
            Action answer = () => completed(Error != null ? new AsyncResult<T>(Error) : new AsyncResult<T>(result()));
            if (Late) _pending.Enqueue(answer);
            else answer();
        }

        /// <summary>
        /// Delivers the queued answers in the order they were asked for.
        /// </summary>
        public void Flush()
        {
            while (_pending.Count > 0) _pending.Dequeue()();
        }

        /// <summary>
        /// Loading succeeds at once whatever Late or Error hold.
        /// </summary>
        public override void LoadAsync(Action<AsyncResult> completed) { completed(new AsyncResult()); }
        public override void GetCountAsync(Action<AsyncResult<int>> completed) { Answer(completed, () => Items.Count); }
        public override void GetItemAsync(int index, Action<AsyncResult<string>> completed) { Answer(completed, () => Items[index]); }
        public override void GetIndexOfAsync(string item, Action<AsyncResult<int>> completed) { Answer(completed, () => Items.IndexOf(item)); }
    }

    public class VirtualizingCollectionTests
    {
        /// <summary>
        /// With the cache on, the second Count and the second list[1] come from the cache, so the
        /// count is fetched once and only index 1 is fetched. IndexOf goes through GetIndexOf.
        /// </summary>
        [Fact]
        public void WithTheCacheEachItemAndTheCountAreReadOnce()
        {
            var list = new CountingCollection(true) { Items = { "a", "b" } };

            Assert.Equal(2, list.Count);
            Assert.Equal(2, list.Count);
            Assert.Equal("b", list[1]);
            Assert.Equal("b", list[1]);

            Assert.Equal(1, list.CountReads);
            Assert.Equal(1, list.ItemReads);
            Assert.Equal(1, list.IndexOf("b"));
            Assert.Equal(0, list.IndexOf("a"));
        }

        /// <summary>
        /// Replace at index 0 drops only that slot, so list[1] still shows the cached "b" although
        /// the source now holds "B". Reset then drops every slot and the count, so the new count of
        /// 3 and "B" both appear.
        /// </summary>
        [Fact]
        public void ReplaceDropsOneSlotAndResetDropsAll()
        {
            var list = new CountingCollection(true) { Items = { "a", "b" } };
            var events = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => events.Add(e.Action);
            Assert.Equal("a", list[0]);
            Assert.Equal("b", list[1]);

            list.Items[0] = "A";
            list.Items[1] = "B";
            list.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, "A", "a", 0));
            Assert.Equal("A", list[0]);
            Assert.Equal("b", list[1]);

            list.Items.Add("c");
            list.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            Assert.Equal(3, list.Count);
            Assert.Equal("B", list[1]);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Reset }, events);
        }

        /// <summary>
        /// Add and Remove drop the cached count and items, so the inserted "z" is seen at index 0
        /// and "a" at index 1, and after the removal "a" is back at 0.
        /// </summary>
        [Fact]
        public void AddAndRemoveDropTheCache()
        {
            var list = new CountingCollection(true) { Items = { "a", "b" } };
            Assert.Equal(2, list.Count);
            Assert.Equal("a", list[0]);

            list.Items.Insert(0, "z");
            list.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, "z", 0));
            Assert.Equal(3, list.Count);
            Assert.Equal("z", list[0]);
            Assert.Equal("a", list[1]);

            list.Items.RemoveAt(0);
            list.Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, "z", 0));
            Assert.Equal(2, list.Count);
            Assert.Equal("a", list[0]);
        }

        /// <summary>
        /// Without the cache, each of the two item reads and the two count reads goes to the
        /// source.
        /// </summary>
        [Fact]
        public void WithoutTheCacheEveryReadAsksAgain()
        {
            var list = new CountingCollection(false) { Items = { "a" } };
            var x = list[0] + list[0] + list.Count + list.Count;

            Assert.Equal(2, list.ItemReads);
            Assert.Equal(2, list.CountReads);
        }

        /// <summary>
        /// A null from the source is not cached, so the next read asks the source again and sees
        /// the later value.
        /// </summary>
        [Fact]
        public void NullItemsAreNotKept()
        {
            var list = new CountingCollection(true) { Items = { null } };
            Assert.Null(list[0]);
            list.Items[0] = "late";

            Assert.Equal("late", list[0]);
        }

        [Fact]
        public void ItIsReadOnly()
        {
            var list = new CountingCollection(true);
            Assert.True(list.IsReadOnly);
            Assert.Throws<NotImplementedException>(() => list.Add("x"));
        }

        /// <summary>
        /// The photo viewer's list of view models over an album's items.
        /// </summary>
        [Fact]
        public void AConvertedListShowsTheItemsThatFollowARemovedOne()
        {
            var items = new ObservableCollection<string> { "a", "b", "c" };
            var list = new ConvertCollection<string, string>(items, s => s.ToUpperInvariant());
            Assert.Equal("B", list[1]);
            Assert.Equal("C", list[2]);

            items.RemoveAt(0);

            Assert.Equal(new[] { "B", "C" }, new[] { list[0], list[1] });
        }

        #region FileSystemList

        /// <summary>
        /// With no List set, Count is 0 and IndexOf finds nothing.
        /// </summary>
        [Fact]
        public void AFileSystemListWithoutAListIsEmpty()
        {
            var list = new FileSystemList<FileSystemItem>("a");

            Assert.Equal(0, list.Count);
            Assert.Equal(-1, list.IndexOf(new FileSystemFile { Id = "x" }));
        }

        /// <summary>
        /// Setting List raises a single Reset. IndexOf then finds a different FileSystemFile
        /// instance that has the same Id.
        /// </summary>
        [Fact]
        public void SettingTheListTellsTheViews()
        {
            var list = new FileSystemList<FileSystemItem>("a");
            var events = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => events.Add(e.Action);

            list.List = new List<FileSystemItem> { new FileSystemFile { Id = "x" } };

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal("x", list[0].Id);
            Assert.Equal(0, list.IndexOf(new FileSystemFile { Id = "x" }));
        }

        /// <summary>
        /// After List is replaced, changes to the old collection are no longer passed on; only the
        /// Replace in the current one reaches listeners.
        /// </summary>
        [Fact]
        public void OnlyTheCurrentListsChangesArePassedOn()
        {
            var list = new FileSystemList<FileSystemItem>("a");
            var old = new ObservableCollection<FileSystemItem> { new FileSystemFile { Id = "x" } };
            var now = new ObservableCollection<FileSystemItem> { new FileSystemFile { Id = "y" } };
            list.List = old;
            list.List = now;
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (s, e) => events.Add(e);

            old[0] = new FileSystemFile { Id = "x2" };
            now[0] = new FileSystemFile { Id = "y2" };

            Assert.Equal(NotifyCollectionChangedAction.Replace, events.Single().Action);
            Assert.Equal("y2", list[0].Id);
        }

        #endregion

        #region AsyncCollection

        /// <summary>
        /// When the source answers during the call, the value is returned directly, without a
        /// change event.
        /// </summary>
        [Fact]
        public void AnImmediateAnswerIsReturnedDirectly()
        {
            var list = new LateCollection(true) { Items = { "a", "b" } };

            Assert.Equal(2, list.Count);
            Assert.Equal("b", list[1]);
            Assert.Equal(1, list.IndexOf("b"));
        }

        /// <summary>
        /// Before a late count arrives Count reads as 0, and when it comes a Reset tells views to
        /// ask again.
        /// </summary>
        [Fact]
        public void ALateCountArrivesAsAReset()
        {
            var list = new LateCollection(true) { Items = { "a", "b" }, Late = true };
            var events = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => events.Add(e.Action);

            Assert.Equal(0, list.Count);
            list.Flush();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
            list.Late = false;
            Assert.Equal(2, list.Count);
        }

        /// <summary>
        /// A late item reads as null first, then arrives as a Replace at its own index carrying the
        /// value.
        /// </summary>
        [Fact]
        public void ALateItemArrivesAsAReplaceAtItsIndex()
        {
            var list = new LateCollection(true) { Items = { "a", "b" }, Late = true };
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (s, e) => events.Add(e);

            Assert.Null(list[1]);
            list.Flush();

            Assert.Equal(NotifyCollectionChangedAction.Replace, events.Single().Action);
            Assert.Equal(1, events.Single().NewStartingIndex);
            Assert.Equal("b", events.Single().NewItems[0]);
            list.Late = false;
            Assert.Equal("b", list[1]);
        }

        /// <summary>
        /// Without the cache a late IndexOf gives -1. When the source fails, Count is 0, items are
        /// null and IndexOf is -1, and no change event is raised.
        /// </summary>
        [Fact]
        public void ALateIndexAndErrorsGiveEmptyAnswers()
        {
            var list = new LateCollection(false) { Items = { "a" }, Late = true };
            Assert.Equal(-1, list.IndexOf("a"));

            list.Late = false;
            list.Error = new TimeoutException();
            var events = 0;
            list.CollectionChanged += (s, e) => events++;

            Assert.Equal(0, list.Count);
            Assert.Null(list[0]);
            Assert.Equal(-1, list.IndexOf("a"));
            Assert.Equal(0, events);
        }

        #endregion

        #region HardStack

        /// <summary>
        /// With Maximum 2, pushing a third value drops the oldest, "a". Enumeration runs from the
        /// top down, and Pop on an empty stack throws ArgumentOutOfRangeException. A new stack's
        /// Maximum is int.MaxValue.
        /// </summary>
        [Fact]
        public void AHardStackKeepsItsTopFirstAndDropsTheOldest()
        {
            var stack = new HardStack<string> { Maximum = 2 };
            stack.Push("a");
            stack.Push("b");
            stack.Push("c");

            Assert.Equal(new[] { "c", "b" }, stack);
            Assert.Equal("c", stack.Peek());
            Assert.Equal("c", stack.Pop());
            Assert.Equal("b", stack.Pop());
            Assert.Throws<ArgumentOutOfRangeException>(() => stack.Pop());
            Assert.Equal(int.MaxValue, new HardStack<int>().Maximum);
        }

        #endregion
    }
}
