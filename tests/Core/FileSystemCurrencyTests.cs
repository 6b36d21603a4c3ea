/*
 * Checks how FileSystemCurrency tracks a current folder plus a backward and a forward stack over a
 * MemoryFileSystem that holds folders A to D. The constructor logs every Changing, Changed and
 * History event into one list, in the order they fire. Tests can therefore assert both the
 * resulting stacks and the exact event sequence, while Visit performs setup moves and then empties
 * the log. Backward paths are expected most recent first and forward paths nearest first, as the
 * arrays in Back and Forward tests show.
 */
using System;
using System.Collections.Generic;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.Core
{
    /// <summary>
    /// FileSystemCurrency: the current folder and its back and forward history, as the explorer
    /// moves through them.
    /// </summary>
    public class FileSystemCurrencyTests
    {
        /// <summary>
        /// None of the four names has an extension, so MemoryFileSystem stores each as a folder
        /// under the root; "Nope" is not among them.
        /// </summary>
        readonly MemoryFileSystem _fs = new MemoryFileSystem("A", "B", "C", "D");
        readonly FileSystemCurrency _currency;
        readonly List<string> _events = new List<string>();

        public FileSystemCurrencyTests()
        {
            _currency = new FileSystemCurrency(_fs);
            _currency.CurrentDirectoryChanging += (s, e) => _events.Add("changing");
            // The handler reads the current directory itself, so each entry proves the new folder
            // is already set by the time Changed fires.
            _currency.CurrentDirectoryChanged += (s, e) => _events.Add("changed:" + _currency.GetCurrentDirectory());
            _currency.HistoryChanged += (s, e) => _events.Add("history");
        }

        /// <summary>
        /// Sets each path with the single-argument call, which the stacks asserted below show
        /// records history. It then clears the log so setup events never reach a test's assertions.
        /// </summary>
        void Visit(params string[] paths)
        {
            foreach (var p in paths)
                _currency.SetCurrentDirectory(p);
            _events.Clear();
        }

        [Fact]
        public void StartsAtTheRootWithoutHistory()
        {
            Assert.Equal("", _currency.GetCurrentDirectory());
            Assert.Empty(_currency.GetBackwardPaths());
            Assert.Empty(_currency.GetForwardPaths());
            Assert.Same(_fs, _currency.FileSystem);
        }

        [Fact]
        public void SettingAFolderKeepsTheOldOneInHistory()
        {
            // The callback has run by the time SetCurrentDirectory returns, because this
            // MemoryFileSystem is not Deferred and answers the existence check inline.
            AsyncResult<string> result = null;
            _currency.SetCurrentDirectory("A", true, r => result = r);

            Assert.Equal("A", result.Result);
            Assert.Equal("A", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "" }, _currency.GetBackwardPaths());
            // Changing fires before the move, Changed after it, and History last, once the root ""
            // has been pushed onto the backward stack.
            Assert.Equal(new[] { "changing", "changed:A", "history" }, _events);
        }

        [Fact]
        public void SettingWithoutHistoryLeavesTheStacks()
        {
            Visit("A");
            // With false, B replaces A without pushing A, so the backward stack still holds only
            // the root and no History event is logged.
            _currency.SetCurrentDirectory("B", false);

            Assert.Equal("B", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "" }, _currency.GetBackwardPaths());
            Assert.Equal(new[] { "changing", "changed:B" }, _events);
        }

        [Fact]
        public void SettingTheSameFolderDoesNothing()
        {
            Visit("A");
            // Setting the folder already current raises no event and does not push a second copy
            // of the root.
            _currency.SetCurrentDirectory("A");

            Assert.Empty(_events);
            Assert.Equal(new[] { "" }, _currency.GetBackwardPaths());
        }

        [Fact]
        public void AnUnknownOrFailingFolderIsReportedAndNotEntered()
        {
            AsyncResult<string> result = null;
            // "Nope" fails the existence check, so the callback gets an error whose message is
            // "Invalid path." and the current folder stays the root.
            _currency.SetCurrentDirectory("Nope", true, r => result = r);
            Assert.Equal("Invalid path.", result.Error.Message);
            Assert.Equal("", _currency.GetCurrentDirectory());

            // Here the existence check fails outright, and the TimeoutException reaches the
            // callback as-is rather than as the invalid-path error.
            var failing = new FileSystemCurrency(new FailingExists());
            failing.SetCurrentDirectory("A", true, r => result = r);
            Assert.IsType<TimeoutException>(result.Error);
            Assert.Equal("", failing.GetCurrentDirectory());

            // A null path throws at once instead of reporting through the callback.
            Assert.Throws<ArgumentNullException>(() => _currency.SetCurrentDirectory(null));
        }

        [Fact]
        public void BackAndForwardMoveOneStep()
        {
            Visit("A", "B");

            // Back(1) from B pops A off the backward stack and pushes B forward. Only Changed and
            // History are logged, with no Changing event for history moves.
            _currency.Back(1);
            Assert.Equal("A", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "" }, _currency.GetBackwardPaths());
            Assert.Equal(new[] { "B" }, _currency.GetForwardPaths());
            Assert.Equal(new[] { "changed:A", "history" }, _events);

            _currency.Forward(1);
            Assert.Equal("B", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "A", "" }, _currency.GetBackwardPaths());
            Assert.Empty(_currency.GetForwardPaths());
        }

        [Fact]
        public void BackSeveralStepsPutsTheSkippedFoldersForward()
        {
            Visit("A", "B", "C");

            // Jumping two steps from C moves past B: the skipped B and the left C both go forward,
            // nearest first, with one Changed and one History for the whole jump.
            _currency.Back(2);

            Assert.Equal("A", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "B", "C" }, _currency.GetForwardPaths());
            Assert.Equal(new[] { "changed:A", "history" }, _events);
        }

        [Fact]
        public void ANegativeCountGoesTheOtherWay()
        {
            Visit("A", "B");
            // A negative count reverses the direction: Forward(-1) acts as Back(1), and Back(-1)
            // as Forward(1).
            _currency.Forward(-1);
            Assert.Equal("A", _currency.GetCurrentDirectory());
            _currency.Back(-1);
            Assert.Equal("B", _currency.GetCurrentDirectory());
        }

        [Fact]
        public void NothingToGoBackOrForwardToDoesNothing()
        {
            // With both stacks empty, and with a count of zero, no move happens and nothing is
            // logged.
            _currency.Back(1);
            _currency.Forward(1);
            _currency.Back(0);

            Assert.Equal("", _currency.GetCurrentDirectory());
            Assert.Empty(_events);
        }

        [Fact]
        public void GoingFurtherThanTheHistoryStopsAtItsEnd()
        {
            Visit("A", "B");

            // Back(5) with two backward entries stops after two, at the root, so the Changed entry
            // ends with an empty folder name.
            _currency.Back(5);
            Assert.Equal("", _currency.GetCurrentDirectory());
            Assert.Empty(_currency.GetBackwardPaths());
            Assert.Equal(new[] { "A", "B" }, _currency.GetForwardPaths());
            Assert.Equal(new[] { "changed:", "history" }, _events);

            // Forward(7) likewise stops after the two forward entries.
            _currency.Forward(7);
            Assert.Equal("B", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "A", "" }, _currency.GetBackwardPaths());
            Assert.Empty(_currency.GetForwardPaths());
        }

        [Fact]
        public void VisitingAfterGoingBackClearsTheForwardHistory()
        {
            Visit("A", "B");
            _currency.Back(1);
            // Entering C after going back discards B from the forward stack and pushes A.
            _currency.SetCurrentDirectory("C");

            Assert.Empty(_currency.GetForwardPaths());
            Assert.Equal(new[] { "A", "" }, _currency.GetBackwardPaths());
        }

        [Fact]
        public void TheStackSizeDropsTheOldestFolders()
        {
            // With a size of 2, visiting A, B, C, D pushes "", A, B, C in turn, but only the
            // newest two, C and B, remain.
            _currency.HistoryStackSize = 2;
            Visit("A", "B", "C", "D");

            Assert.Equal(2, _currency.HistoryStackSize);
            Assert.Equal(new[] { "C", "B" }, _currency.GetBackwardPaths());

            // Back(2) from D ends at B, the oldest entry kept, leaving C and D forward.
            _currency.Back(2);
            Assert.Equal("B", _currency.GetCurrentDirectory());
            Assert.Equal(new[] { "C", "D" }, _currency.GetForwardPaths());
        }

        [Fact]
        public void ClearHistoryKeepsTheCurrentFolder()
        {
            Visit("A", "B");
            _currency.Back(1);
            _events.Clear();

            // Clearing empties both stacks and raises only History; the folder does not change, so
            // no Changing or Changed is logged.
            _currency.ClearHistory();

            Assert.Equal("A", _currency.GetCurrentDirectory());
            Assert.Empty(_currency.GetBackwardPaths());
            Assert.Empty(_currency.GetForwardPaths());
            Assert.Equal(new[] { "history" }, _events);
        }

        /// <summary>
        /// Like an empty MemoryFileSystem, except that the existence check always fails inline with
        /// a TimeoutException.
        /// </summary>
        class FailingExists : MemoryFileSystem
        {
            protected override void ExistsDirectoryOverride(string path, Action<AsyncResult<bool>> completed)
            {
                completed(new AsyncResult<bool>(new TimeoutException()));
            }
        }
    }
}
