/*
 * Wraps raw search hits in view models that carry the data for display. SearchCollection builds
 * each wrapper on demand from the underlying virtualizing collection. The visuals manager supplies
 * the view model and template, and the provider comes from the connection named by the first
 * segment of the item's directory path.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obvovia.Phone.Collections;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone
{
    public class SearchItemViewModel
    {
        public FileSystemItemViewModel FileViewModel { get; set; }
        public DataTemplate FileTemplate { get; set; }
        public IProvider Provider { get; set; }
        public FileSystemSearchItem Data { get; set; }
        /// <summary>
        /// Read live from the search singleton, so every item shows the current query rather than
        /// one captured at creation.
        /// </summary>
        public String Query { get { return SearchViewModel.Instance.Query; } }
    }

    public class SearchCollection : TransformedCollection<FileSystemSearchItem, SearchItemViewModel>
    {
        public SearchCollection(IVirtualizingCollection<FileSystemSearchItem> collection)
            : base(collection)
        {
        }

        protected override SearchItemViewModel Transform(FileSystemSearchItem item)
        {
            var visualsManager = MainViewModel.Instance.GlobalManager.VisualsManager;
            var globalFileSystem = MainViewModel.Instance.GlobalManager.FileSystem as GlobalFileSystem;
            var fileViewModel = visualsManager.GetViewModel(item.DirectoryId, item.Item);
            var fileTemplate = visualsManager.GetSmallItemTemplateWithoutName(item.DirectoryId, item.Item);
            // The first path segment names the connection. For example, a DirectoryId splitting to
            // ["c1","Photos"] gives "c1". FirstOrDefault yields null for an empty path.
            var connectionId = Path.SplitPath(item.DirectoryId).FirstOrDefault();
            var provider = globalFileSystem.GetConnection(connectionId).Provider;

            return new SearchItemViewModel { Data = item, FileViewModel = fileViewModel, FileTemplate = fileTemplate, Provider = provider };
        }

        protected override FileSystemSearchItem TransformBack(SearchItemViewModel item)
        {
            // Returns the original search item, so a transform and then a transform back
            // round-trips to the same object.
            return item.Data;
        }
    }
}
