using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Subset of the DriverLogVehicle object which contains
    /// info that is known immediately when asset connects
    /// and is easily available (i.e. already in the device DB)
    /// </summary>
    public interface IDriverLogVehicle : ISyncModel
    {
        int DriverLogId { get; }
        /// <summary>
        /// DriverLogId and ExternalDriverLogId are separate keys, so do not assume they match.
        /// </summary>
        int ExternalDriverLogId { get; }
        int? MotorCarrierId { get; }
        int VehicleId { get; }
        string VehicleName { get; }

        /// <summary>
        /// Matching back to the mobile DB TrailerID field
        /// </summary>
        int? TrailerId { get; }
        string TrailerName { get; }
        /// <summary>
        /// Both odometer values are nullable, so a distance cannot be derived until both are
        /// present.
        /// </summary>
        decimal? StartingOdometer { get; }
        decimal? EndingOdometer { get; }
        DateTimeOffset StartDateTime { get; }
        /// <summary>
        /// A null EndDateTime marks a period that is still open. StartDateTime and the vehicle
        /// fields are always set.
        /// </summary>
        DateTimeOffset? EndDateTime { get; }
        bool IsBluetooth { get; }
    }
}
