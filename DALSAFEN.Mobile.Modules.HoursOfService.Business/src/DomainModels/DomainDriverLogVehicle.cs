/*
 * Ties a driver log to the vehicle and optional trailer used on it, with odometer readings and
 * time bounds. The id and name properties read through to the held asset objects, and sync
 * bookkeeping sits alongside.
 */
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainDriverLogVehicle : IDriverLogVehicle, ISyncModel, IVehicleHistoryEntryWithOdometer
    {
        public IMotorCarrierVehicle Vehicle { get; set; }

        public IMotorCarrierAsset Trailer { get; set; }

        public int DriverLogId { get; set; }
        public int ExternalDriverLogId { get; set; }
        public int? MotorCarrierId { get; set; }


        public int VehicleId => Vehicle?.Id ?? 0;
        public string VehicleName => Vehicle?.Name;
        /// <summary>
        /// Never null despite its nullable type: with no Trailer it gives 0.
        /// </summary>
        public int? TrailerId => Trailer?.Id ?? 0;
        public string TrailerName => Trailer?.Name;

        public decimal? StartingOdometer { get; set; }
        public decimal? EndingOdometer { get; set; }
        public DateTimeOffset StartDateTime { get; set; }
        public DateTimeOffset? EndDateTime { get; set; }
        public bool IsBluetooth { get; set; }

        #region Sync

        public bool IsSynced { get; set; }
        public int LocalId { get; set; }

        #endregion

        public int Id { get; set; }
        /// <summary>
        /// Same value as VehicleId, so 0 while Vehicle is unset.
        /// </summary>
        public int AssetId => this.VehicleId;
        public Guid MobileId { get; set; }
    }
}
