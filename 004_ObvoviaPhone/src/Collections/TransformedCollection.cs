/*
 * Presents a list as a collection of another item type, converting each item on every read instead
 * of storing converted copies. Subclasses supply both directions. Index lookups convert the item
 * back and search the list, so TransformBack must yield an item that the list's IndexOf treats as
 * equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Collections {
    public abstract class TransformedCollection<T1, T2> : WrappedCollection<T2>, IEnumerable<T2> where T1 : class where T2 : class {

        private IVirtualizingCollection<T1> innerList;
        private IList<T1> InnerList { get; set; }

        public TransformedCollection(IList<T1> innerList) : base(false, innerList) {
            this.InnerList = innerList;
        }

        protected abstract T2 Transform(T1 item);

        protected override T2 GetItem(int index) {
            return Transform(InnerList[index]);
        }

        protected override int GetCount() {
            return InnerList.Count;
        }

        protected override int GetIndexOf(T2 item) {
            return InnerList.IndexOf(TransformBack(item));
        }
        protected abstract T1 TransformBack(T2 item);

        public IEnumerator<T2> GetEnumerator() {
            return InnerList.Select<T1, T2>(Transform).GetEnumerator();
        }
    }
}
