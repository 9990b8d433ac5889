using System;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Something that changes the logs of one or more dates.
    /// </summary>
    public interface IAffectsMultipleLogDates
    {
        IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }
    }
}
