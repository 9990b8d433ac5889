using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines an event that can be recorded for HOS that is not Automatically Driver Selected When Vehicle In Motion.
    /// </summary>
    public interface IStatusEvent
    {
        /// <summary>
        /// Gets or sets the operator id.
        /// </summary>
        int OperatorId { get; set; }

        /// <summary>
        /// Gets type of HOS event as defined by this class if applicable.
        /// </summary>
        HosEventType EventType { get; }

        /// <summary>
        /// Gets a numeric value representing the event type base on EventType.
        /// </summary>
        int EventCode { get; }

        /// <summary>
        /// Gets or sets the occurrence timestamp of this status event.
        /// </summary>
        DateTimeOffset EventOccurredOn { get; set; }
    }
}
