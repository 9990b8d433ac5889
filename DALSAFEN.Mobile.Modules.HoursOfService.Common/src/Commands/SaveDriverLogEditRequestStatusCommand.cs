using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Uploads the status (received, acknowledged, approved, rejected) of an office edit request.
    /// </summary>
    public class SaveDriverLogEditRequestStatusCommand : ICommand, IOfficeRequest
    {
        public int Id { get; set; }
        public DateTimeOffset? RequestedOn { get; set; }
        public string RequestedBy { get; set; }
        public DateTimeOffset? LogStartedOn { get; set; }
        public DateTimeOffset? ReceivedOn { get; set; }
        public DateTimeOffset? AcknowledgedOn { get; set; }
        public DateTimeOffset? ApprovedOn { get; set; }
        public DateTimeOffset? RejectedOn { get; set; }
        public int OperatorId { get; set; }
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }

        public SaveDriverLogEditRequestStatusCommand()
        {
        }

        public SaveDriverLogEditRequestStatusCommand(IDriverLogEditRequestGroup editRequest)
        {
            Id = editRequest.Id;
            RequestedOn = editRequest.RequestedOn;
            RequestedBy = editRequest.RequestedBy;
            LogStartedOn = editRequest.LogStartedOn;
            ReceivedOn = editRequest.ReceivedOn;
            AcknowledgedOn = editRequest.AcknowledgedOn;
            ApprovedOn = editRequest.ApprovedOn;
            RejectedOn = editRequest.RejectedOn;
            OperatorId = editRequest.OperatorId;
            AffectsLogDates = editRequest.AffectsLogDates;
        }
    }
}
