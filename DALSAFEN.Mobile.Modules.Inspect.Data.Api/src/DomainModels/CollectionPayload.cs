/*
 * Holds one page of a paged list: its items plus the page size, page number, record count and page
 * count.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels
{
    internal class CollectionPayload<T>
    {
        public List<T> Collection { get; set; }
        public long PageSize { get; set; }
        public long PageNumber { get; set; }
        public long RecordCount { get; set; }
        public long TotalPages { get; set; }
    }
}
