using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Certifies (or uncertifies) an operator's duty day.
    /// </summary>
    public class CertifyDutyDayCommand : ICommand
    {
        public int OperatorId { get; set; }
        public int DutyDayId { get; set; }
        public DateTimeOffset? CertifiedOn { get; set; }
        public DateTime Date { get; set; }
    }
}
