/*
 * Driver log entry extended with the end of an automatically recorded event: ending time, ending
 * engine and derived odometers, and starting and ending location descriptions with their sources.
 * Odometers and sources are nullable, so unknown values stay distinct from zero.
 */
using System;
using Shared = DALSAFEN.Shared.HoursOfService;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainRemoteRecordedEvent : DomainDriverLogEntry, Shared::Common.Models.IAutoRecordedEvent
    {
        public DateTimeOffset EventEndedOn { get; set; }
        public decimal? EndingEngineOdometer { get; set; }
        public decimal? EndingDerivedOdometer { get; set; }
        public string EndingLocationDescription { get; set; }
        public Shared::Common.Enums.HosLocationDescriptionSource? EndingLocationDescriptionSource { get; set; }
        public string StartingLocationDescription { get; set; }
        public Shared::Common.Enums.HosLocationDescriptionSource? StartingLocationDescriptionSource{ get; set; }
    }
}
