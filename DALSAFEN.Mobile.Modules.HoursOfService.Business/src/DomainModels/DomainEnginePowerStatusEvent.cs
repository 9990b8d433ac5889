/*
 * Engine power state event whose event code and ignition flag are both derived from the settable
 * Status.
 */
using Common = DALSAFEN.Mobile.Modules.HoursOfService.Common;
using Shared = DALSAFEN.Shared.HoursOfService;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainEnginePowerStatusEvent : Shared::Common.Models.IEnginePowerStatusEvent
    {
        /// <summary>
        /// Ignition counts as on only for the two power-up statuses, whatever their location
        /// precision; every other status gives false.
        /// </summary>
        public bool IgnitionOn => Status == Shared::Common.Enums.HosEnginePowerStatus.PowerUpWithReducedLocationPrecision || Status == Shared::Common.Enums.HosEnginePowerStatus.PowerUpWithConventionalLocationPrecision;

        public Shared::Common.Enums.HosEnginePowerStatus Status { get; set; }

        public int AssetId { get; set; }

        public int OperatorId { get; set; }

        public Shared::Common.Enums.HosEventType EventType => Shared::Common.Enums.HosEventType.EnginePowerState;

        /// <summary>
        /// The code is the enum's underlying integer, so renumbering HosEnginePowerStatus changes
        /// the codes produced.
        /// </summary>
        public int EventCode => (int) Status;

        public System.DateTimeOffset EventOccurredOn { get; set; }
    }
}
