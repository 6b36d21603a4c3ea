using System;
using System.Collections.Generic;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Google
{
    /// <summary>
    /// One page of a GData feed: the entries as Result, with the feed's OpenSearch values. A value
    /// the feed does not carry is -1.
    /// </summary>
    public class GoogleFeedResponse<T> : AsyncResult<IList<T>>
    {
        public GoogleFeedResponse(int totalResults, int startIndex, int itemsPerPage, IList<T> items)
            : base(items)
        {
            TotalResults = totalResults;
            StartIndex = startIndex;
            ItemsPerPage = itemsPerPage;
        }

        public GoogleFeedResponse(Exception error)
            : base(error)
        {
        }

        public int TotalResults { get; private set; }

        public int StartIndex { get; private set; }

        public int ItemsPerPage { get; private set; }
    }
}
