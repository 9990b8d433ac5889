using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks an edit request as uploaded.
    /// </summary>
    public class MarkDriverLogEditRequestAsSyncedCommand : ICommand
    {
        public IDriverLogEditRequestGroup EditRequestGroup { get; set; }
    }
}
