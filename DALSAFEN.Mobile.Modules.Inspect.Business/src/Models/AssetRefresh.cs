/*
 * Holds the time of the last full asset download and the operator id it was made for.
 */
using System;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Models
{
    internal class AssetRefresh
    {
        public DateTimeOffset? LastRefresh { get; set; }
        public int OperatorId { get; set; }
    }
}
