using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Uploads a changed duty day.
    /// </summary>
    public class SaveDutyDayCommand : ICommand
    {
        public IDutyDay DutyDay { get; set; }
    }
}
