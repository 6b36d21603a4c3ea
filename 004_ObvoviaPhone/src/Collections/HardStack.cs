using System.Collections.Generic;
using System.Linq;

namespace Obvovia.Phone.Collections
{
    /// <summary>
    /// A stack-like collection with a maximum number of items allowed
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HardStack<T> : List<T>
    {
        /// <summary>
        /// Without a set Maximum the stack is effectively unbounded.
        /// </summary>
        public HardStack()
        {
            this.Maximum = int.MaxValue;
        }

        /// <summary>
        /// The maximum number of items allowed on the stack.
        /// </summary>
        public int Maximum { get; set; }

        /// <summary>
        /// Returns the first item from the top.
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            // The top of the stack is element 0. Peek and Pop throw on an empty stack, as List
            // indexing does.
            return this[0];
        }

        public T Pop()
        {
            var res = this[0];
            RemoveAt(0);
            return res;
        }

        public void Push(T item)
        {
            // The newest item goes to the front, so the oldest items are dropped from the end. For
            // example, with Maximum 3, pushing a fourth item removes the first one pushed.
            Insert(0, item);
            // A loop rather than a single removal, so that lowering Maximum is enforced at the
            // next Push.
            while (this.Count > this.Maximum)
                RemoveAt(this.Count - 1);
        }
    }
}
