using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Keeps an inspection the inspections module completed.
    /// </summary>
    public class SaveCompletedInspectionCommand : ICommand
    {
        public InspectionCompletedMessage Inspection { get; set; }

        public SaveCompletedInspectionCommand(InspectionCompletedMessage inspection)
        {
            Inspection = inspection;
        }
    }
}
