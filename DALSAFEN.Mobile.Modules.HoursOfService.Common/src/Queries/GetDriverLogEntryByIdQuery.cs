using System;
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The log entries with the given entry ids.
    /// </summary>
    public class GetDriverLogEntryByIdQuery : IQuery
    {
        public IEnumerable<Guid> DriverLogEntryIds { get; set; }
    }
}
