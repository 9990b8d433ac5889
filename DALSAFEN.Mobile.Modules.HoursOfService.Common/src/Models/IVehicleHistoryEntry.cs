using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// MobileId, not StartDateTime, is the key that joins local rows to backend rows.
    /// </summary>
    public interface IVehicleHistoryEntry : ISyncModel
    {
        int AssetId { get; }
        int? TrailerId { get; }
        string TrailerName { get; }
        DateTimeOffset StartDateTime { get; }
        /// <summary>
        /// The only settable field, so an open period can be closed by setting its end time.
        /// </summary>
        DateTimeOffset? EndDateTime { get; set; }
        bool IsBluetooth { get; }

        /// <summary>
        /// Because we want to have this work as an offline app and prompt drivers for
        /// vehicle inspections when they first connect up, this has to happen locally
        /// before synching details to the backend. We need a stable way to relate the
        /// entry we generate locally now to the one we send a mobile record to the backend
        /// about later so they can be used as natural join keys/FKs.
        /// The StartDateTime field can NOT be that because if it is assigned the exact same timestamp
        /// value as another table's entry, 
        /// things can get really weird
        /// </summary>
        Guid MobileId { get; }
    }
}
