using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Common.Services
{
    /// <summary>
    /// Defines a service to edit a driver log
    /// </summary>
    public interface IDriverLogEditService
    {
        /// <summary>
        /// Overwrites a driver log event
        /// </summary>
        /// <param name="logEntries">The list of driver log entries to overwrite</param>
        /// <param name="autoRecordedEvents">The optional list of auto recorded events</param>
        /// <returns>An EditResult object with the recording result.</returns>
        EditResult Overwrite(IEnumerable<IDriverLogEntry> logEntries, IEnumerable<IAutoRecordedEvent> autoRecordedEvents);
    }
}
