/*
 * Exposes whatever IList<T> is assigned to List through the VirtualizingCollection overrides for
 * count, item and index lookup. Assigning a list moves the change subscription from the old list
 * to the new one, then invalidates items and raises a Reset. Change events from an observable list
 * are forwarded unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;

using System.Collections.Specialized;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// Provides List-Access to the contents of a given <see cref="FileSystemItem"/>.
    /// Will be repopulated if the given item changes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FileSystemList<T> : VirtualizingCollection<T> where T : FileSystemItem
    {
        public FileSystemList(string path)
            : base(false)
        {

        }

        IList<T> _list;

        public IList<T> List
        {
            get { return _list; }
            set
            {
                // Unsubscribing before the field is replaced keeps the previous list from still
                // forwarding its changes here.
                if (_list is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_list).CollectionChanged -= FileSystemList_CollectionChanged;

                _list = value;

                if (_list is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_list).CollectionChanged += FileSystemList_CollectionChanged;

                InvalidateItems();
                // Reset tells listeners the whole content changed, since the new list may differ
                // entirely from the old one.
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        void FileSystemList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged(e);
        }

        protected override int GetCount()
        {
            // With no list assigned the collection acts as empty: count 0, default item, index -1.
            if (_list == null)
                return 0;
            else
                return _list.Count;
        }

        protected override T GetItem(int index)
        {
            if (_list == null)
                return default(T);
            else
                return _list[index];
        }

        protected override int GetIndexOf(T item)
        {
            if (_list == null)
                return -1;
            else
                return _list.IndexOf(item);
        }
    }
}
