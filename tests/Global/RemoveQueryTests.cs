using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Xunit;

namespace Obvovia.Tests.Global
{
    /// <summary>
    /// The providers' refresh drops kept pages naming fewer predicates than their queries have
    /// parameters (all album pages; one album's photo pages), meaning any value of the others.
    /// </summary>
    public class RemoveQueryTests
    {
        /// <summary>
        /// Albums at the root and photos in each album, read by pages as the providers read them;
        /// the pages arrive later, as web answers do, so that they are kept.
        /// </summary>
        private class PagedFileSystem : FileSystemAsync
        {
            public List<string> Queries = new List<string>();

            private void GetAlbumsQuery(int start, int size, Transaction<IList<FileSystemItem>> transaction)
            {
                Queries.Add("albums");
                Dispatcher.CurrentDispatcher.BeginInvoke(() => transaction.End(new List<FileSystemItem>()));
            }

            private void GetPhotosQuery(string album, int start, int size, Transaction<IList<FileSystemItem>> transaction)
            {
                Queries.Add(album);
                Dispatcher.CurrentDispatcher.BeginInvoke(() => transaction.End(new List<FileSystemItem>()));
            }

            protected override void GetDirectoriesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
            {
                ExecuteQuery<int, int, IList<FileSystemItem>>(GetAlbumsQuery, 1, 10, completed);
            }

            protected override void GetFilesOverride(string path, Action<AsyncResult<IList<FileSystemItem>>> completed)
            {
                ExecuteQuery<string, int, int, IList<FileSystemItem>>(GetPhotosQuery, path, 1, 10, completed);
            }

            protected override void RefreshOverride(string path, bool invalidateSubdirectories, bool invalidateFiles)
            {
                if (path == "")
                    RemoveQuery<int, int, IList<FileSystemItem>>(GetAlbumsQuery);
                else
                    RemoveQuery<string, int, int, IList<FileSystemItem>>(GetPhotosQuery, album => album == path);
            }
        }

        [Fact]
        public void ARefreshDropsTheKeptPagesOfWhatItNamesOnly()
        {
            var fileSystem = new PagedFileSystem();
            Action read = () =>
            {
                fileSystem.GetDirectories("", r => { });
                fileSystem.GetFiles("a", r => { });
                fileSystem.GetFiles("b", r => { });
                Obvovia.Tests.Core.MemoryFileSystem.Pump();
            };

            read();
            fileSystem.Refresh("", true, true);
            fileSystem.Refresh("a", true, true);
            read();

            Assert.Equal(new[] { "albums", "a", "b", "albums", "a" }, fileSystem.Queries);
        }
    }
}
