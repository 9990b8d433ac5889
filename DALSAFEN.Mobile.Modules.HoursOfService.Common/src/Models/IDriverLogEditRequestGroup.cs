/*
 * An office request that groups several edit entries, with the old and new shipping numbers and a
 * flag for whether that number changed.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IDriverLogEditRequestGroup : IOfficeRequest, ISyncModel
    {
        IEnumerable<IDriverLogEditEntry> Entries { get; set; }

        string OldShippingNumber { get; set; }

        string NewShippingNumber { get; set; }

        bool ShippingNumberChanged { get; set; }
    }
}
