/*
 * Plain settable property bag for an engine power status event behind IEnginePowerStatusEvent. The
 * ignition history handler fills it from driver log rows through AutoMapper.
 */
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels
{
    internal class DomainEnginePowerStatusEvent : IEnginePowerStatusEvent
    {
        public bool IgnitionOn { get; set; }
        public int AssetId { get; set; }
        public int OperatorId { get; set; }
        public int EventCode { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        public HosEnginePowerStatus Status { get; set; }
        public HosEventType EventType { get; set; }
    }
}
