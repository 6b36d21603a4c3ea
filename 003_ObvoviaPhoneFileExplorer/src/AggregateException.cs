using System;
using System.Collections.Generic;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Exception aggregation for asynchronous, parallel operations
    /// </summary>
    public class AggregateException : Exception
    {
        /// <summary>
        /// Windows Phone 7.1 offers no System.AggregateException, so this type fills that role.
        /// </summary>
        public AggregateException(IEnumerable<Exception> exceptions)
        {

        }
    }
}
