/*
 * Holds one page of a paged result: the items together with the total, start index and page size
 * that came with them, all set by the constructor; only Items can be replaced afterwards.
 */
using System.Collections.Generic;

namespace Obvovia.Phone.FileSystem
{
    public class GoogleResponse<T>
    {
        public GoogleResponse(int totalResults, int startIndex, int itemsPerPage, IList<T> items)
        {
            this.TotalResults = totalResults;
            this.StartIndex = startIndex;
            this.ItemsPerPage = itemsPerPage;
            this.Items = items;
        }
        public IList<T> Items { get; set; }

        public int TotalResults { get; private set; }

        public int StartIndex { get; private set; }

        public int ItemsPerPage { get; private set; }
    }
}
