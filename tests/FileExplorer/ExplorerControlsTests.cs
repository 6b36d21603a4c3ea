/*
 * Tests UIThreadCollection and FileExplorerProgressBar with the test thread playing the UI thread.
 * Changes are made on a background thread, and then the test pumps this thread's dispatcher with
 * DoEvents so the queued work runs. The checks are that each change and load reaches the UI side
 * exactly once and that late updates are ignored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using Obvovia.Phone.Collections;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.FileExplorer
{
    /// <summary>
    /// The explorer's controls and lists on the test thread as the UI thread, with the web's
    /// answers arriving on another thread.
    /// </summary>
    public class ExplorerControlsTests
    {
        private static void OnAnotherThread(ThreadStart work)
        {
            // Join makes the background work finish before the test pumps the dispatcher.
            var thread = new Thread(work);
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void ListsArrivingTogetherFromTheWebEndWithTheListShown()
        {
            var inner = new ConcatCollection<string>(false);
            // UIDispatcher is given a Border created on the test thread.
            var list = new UIThreadCollection<string>(new UIDispatcher(new Border()), inner);
            var counts = new List<int>();
            list.CollectionChanged += (s, e) => counts.Add(list.Count);

            OnAnotherThread(() =>
            {
                inner.InsertList(0, new List<string> { "a" });
                inner.InsertList(1, new List<string> { "b", "c" });
            });
            // Pumps the test thread's dispatcher so the work queued from the other thread runs.
            Dispatcher.CurrentDispatcher.DoEvents();

            // Two inserts give two notifications. When the first is handled the list still shows 0
            // items, and after the second it shows all 3.
            Assert.Equal(new[] { 0, 3 }, counts);
            Assert.Equal("c", list[2]);
        }

        [Fact]
        public void EveryChangeAndLoadFromTheWebReachesTheUIThreadOnce()
        {
            var inner = new ObservableCollection<string> { "a" };
            var list = new UIThreadCollection<string>(new UIDispatcher(new Border()), inner);
            int changes = 0, loads = 0;
            list.CollectionChanged += (s, e) => changes++;

            var web = new Thread(() =>
            {
                // 50000 changes, each followed by a load, to stress the queue between the threads.
                for (int i = 0; i < 50000; i++)
                {
                    inner[0] = "b";
                    list.LoadAsync(r => loads++);
                }
            });
            web.Start();
            // Pumps while the thread runs, then once more after it ends to drain the last items.
            while (web.IsAlive)
                Dispatcher.CurrentDispatcher.DoEvents();
            Dispatcher.CurrentDispatcher.DoEvents();

            // Every change and every load callback must arrive exactly once.
            Assert.Equal(50000, changes);
            Assert.Equal(50000, loads);
            Assert.Equal(1, list.Count);
        }

        [Fact]
        public void TheProgressBarLetGoOfItsManagerIgnoresAnUpdateStillQueued()
        {
            // Deferred queues the file system's work, and Pump runs it on the calling thread.
            var fileSystem = new Obvovia.Tests.Core.MemoryFileSystem("docs") { Deferred = true };
            var bar = new FileExplorerProgressBar { GlobalManager = new ExplorerManager(fileSystem) };

            // A listing begins and ends on a web thread.
            OnAnotherThread(() =>
            {
                fileSystem.GetFiles("docs", r => { });
                Obvovia.Tests.Core.MemoryFileSystem.Pump();
            });
            // The manager is detached before the queued progress update is pumped.
            bar.GlobalManager = null;
            Dispatcher.CurrentDispatcher.DoEvents();

            // The detached bar must ignore the queued update and keep opacity 0.
            Assert.Equal(0.0, bar.Opacity);
        }
    }
}
