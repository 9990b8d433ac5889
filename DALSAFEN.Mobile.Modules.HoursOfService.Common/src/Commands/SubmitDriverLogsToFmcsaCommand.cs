using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Submits a time range of the driver's logs to the FMCSA, by email or web service.
    /// </summary>
    public class SubmitDriverLogsToFmcsaCommand : ICommand
    {
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public decimal EngineHours { get; set; }
        public decimal Odometer { get; set; }
        public string InstallationId { get; set; }
        public int MotorCarrierId { get; set; }
        public DateTimeOffset StartingOn { get; set; }
        public DateTimeOffset EndingOn { get; set; }
        public string Comment { get; set; }
        public bool SendViaEmail { get; set; }
    }
}
