/*
 * Groups a driver's duty status events into one section of a shift, as a list tagged with a
 * section type. Its span starts at its own first event. It ends at the first event of the section
 * linked as NextSection, so sections must be chained by callers for End and Duration to close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    /// <summary>
    /// Contain a set of operator duty status entries for a driver log section
    /// </summary>
    internal class DomainDriverLogSection : List<IOperatorDutyStatusEvent>, IDriverLogSection
    {
        private DateTimeOffset? _currentTimestamp;
        /// <summary>
        /// Unset means the live UTC clock, and assigning MinValue or earlier leaves the stored
        /// value unchanged.
        /// </summary>
        internal DateTimeOffset CurrentTime
        {
            get { return _currentTimestamp ?? DateTimeOffset.UtcNow; }
            set
            {
                if (value > DateTimeOffset.MinValue)
                {
                    _currentTimestamp = value;
                }
            }
        }

        public DateTimeOffset? Start => this.FirstOrDefault()?.EventOccurredOn;

        /// <summary>
        /// With no next section, a non-empty section stays open until CurrentTime, while an empty
        /// one gives null. Example: start 08:00, next section starting 11:30, gives a 3.5-hour
        /// Duration.
        /// </summary>
        public DateTimeOffset? End => NextSection?.FirstOrDefault()?.EventOccurredOn ?? ((this.Any()) ? CurrentTime : (DateTimeOffset?)null);

        public IDriverLogSection NextSection { get; set; }

        public HosDriverLogSectionType SectionType { get; set; }

        /// <summary>
        /// This is null whenever Start or End is null, for example when the section has no events.
        /// </summary>
        public TimeSpan?  Duration => End - Start;

        public DomainDriverLogSection()
        {
            
        }

        public DomainDriverLogSection(HosDriverLogSectionType sectionType)
        {
            SectionType = sectionType;
        }
    }
}
