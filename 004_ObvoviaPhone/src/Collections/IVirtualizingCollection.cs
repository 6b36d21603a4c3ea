using System.Collections.Generic;
using System.Collections.Specialized;

namespace Obvovia.Phone.Collections
{
    /// <summary>
    /// A read-only list whose items are fetched on demand and whose changes are announced.
    /// </summary>
    public interface IVirtualizingCollection<T> : IList<T>, INotifyCollectionChanged where T : class
    {
    }
}
