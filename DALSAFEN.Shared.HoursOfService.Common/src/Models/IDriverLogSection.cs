using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents a homogenous duty-status part of a driver log.
    /// </summary>
    public interface IDriverLogSection : IList<IOperatorDutyStatusEvent>
    {
        /// <summary>
        /// Gets the section start time in UTC.
        /// </summary>
        DateTimeOffset? Start { get; }

        /// <summary>
        /// Gets the section end time in UTC.
        /// </summary>
        DateTimeOffset? End { get; }

        /// <summary>
        /// Gets the next section in line.
        /// </summary>
        IDriverLogSection NextSection { get; }

        /// <summary>
        /// Gets the section type.
        /// </summary>
        HosDriverLogSectionType SectionType { get; }

        /// <summary>
        /// Gets the time duration for this section (where the duration is EOD - SOD), if known.
        /// If the section has no end time, then this will return SOD - SOM assuming the section size is greater than 1.
        /// If there is no end time and only one element, then this will be null.
        /// </summary>
        TimeSpan? Duration { get; }
    }
}
