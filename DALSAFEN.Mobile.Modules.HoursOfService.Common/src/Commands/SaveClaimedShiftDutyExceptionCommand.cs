using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Claims a duty exception for an operator; the command is also the claim.
    /// </summary>
    public class SaveClaimedShiftDutyExceptionCommand : ICommand, IClaimedShiftDutyException
    {
        public HosDutyException? ExceptionMode { get; set; }
        public IHosRuleException Exception { get; set; }
        public int OperatorId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string Annotation { get; set; }
        public bool IsSynced { get; set; }
        public int ExceptionTypeId => (int)ExceptionMode.GetValueOrDefault();
    }
}
