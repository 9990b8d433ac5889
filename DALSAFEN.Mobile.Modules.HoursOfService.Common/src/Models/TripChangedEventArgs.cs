using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A trip that started or ended, and whether the vehicle or the trailer changed with it.
    /// </summary>
    public class TripChangedEventArgs : EventArgs
    {
        public IVehicleHistoryEntry Trip { get; }
        public bool AssetChanged { get; }
        public bool TrailerChanged { get; }

        public TripChangedEventArgs(IVehicleHistoryEntry trip, bool assetChanged, bool trailerChanged)
        {
            Trip = trip;
            AssetChanged = assetChanged;
            TrailerChanged = trailerChanged;
        }
    }
}
