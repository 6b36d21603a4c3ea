/*
 * Presents a virtualizing list of file system items as view models. Each view model is built by
 * the transform the caller passes in, and is mapped back to its item through Data. The transform
 * must therefore return a view model whose Data is the given item.
 */
using System;
using System.Windows.Media;
using Obvovia.Phone.Collections;
using System.Collections.Generic;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    internal class FileViewCollection : Obvovia.Phone.Collections.TransformedCollection<FileSystemItem, FileSystemItemViewModel>
    {

        Func<FileSystemItem, FileSystemItemViewModel> _transform;

        public FileViewCollection(IVirtualizingCollection<FileSystemItem> innerList, Func<FileSystemItem, FileSystemItemViewModel> transform)
            : base(innerList)
        {
            _transform = transform;
        }

        protected override FileSystemItemViewModel Transform(FileSystemItem item)
        {
            return _transform(item);
        }

        protected override FileSystemItem TransformBack(FileSystemItemViewModel item)
        {
            return item.Data;
        }
    }
}
