using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Records a step (receive, acknowledge, approve, reject) of an edit request on the device.
    /// </summary>
    public class UpdateDriverLogEditRequestStatusCommand : ICommand
    {
        public int EditRequestId { get; set; }
        public RequestUpdateOperation Operation { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
