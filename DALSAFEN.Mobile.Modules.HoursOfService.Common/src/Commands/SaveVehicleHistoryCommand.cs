using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves a trip of a driver; IsSynced, when given, overrides the entry's flag.
    /// </summary>
    public class SaveVehicleHistoryCommand : ICommand
    {
        public IVehicleHistoryEntry Data { get; set; }
        public IDriver Driver { get; set; }
        public bool? IsSynced { get; set; }

        public SaveVehicleHistoryCommand(IVehicleHistoryEntry data, IDriver driver, bool? isSynced = null)
        {
            Data = data;
            Driver = driver;
            IsSynced = isSynced;
        }
    }
}
