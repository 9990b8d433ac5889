/*
 * Builds a read-only snapshot of an engine control module reading tied to a vehicle's id, copying
 * each value once in the constructor and falling back to defaults when the vehicle or reading is
 * null.
 */
using System;
using Common = DALSAFEN.Mobile.Modules.HoursOfService.Common;
using Framework = DALSAFEN.Shared.Mobile.Framework;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainEngineControlModuleReading: Common.Models.IEngineControlModuleReading
    {

        public int AssetId { get; private set; }
        public float Speed { get; private set; }
        public decimal? EngineOdometer { get; private set; }
        public decimal? DerivedOdometer { get; private set; }
        public ushort RPM { get; private set; }
        public decimal? TotalEngineHours { get; private set; }
        public DateTimeOffset Timestamp { get; private set; }

        public DomainEngineControlModuleReading (Common.Models.IMotorCarrierVehicle vehicle, Common.Models.IEngineControlModuleReading readingData)
        {
            // A null vehicle gives AssetId 0.
            AssetId = vehicle?.Id ?? 0;
            // With a null reading, Speed and RPM become 0, while the odometers and engine hours
            // stay null.
            Speed = readingData?.Speed ?? 0;
            EngineOdometer = readingData?.EngineOdometer;
            DerivedOdometer = readingData?.DerivedOdometer;
            RPM = readingData?.RPM ?? 0;
            TotalEngineHours = readingData?.TotalEngineHours;
            // A null reading is stamped with the local current time at construction.
            Timestamp = readingData?.Timestamp ?? DateTimeOffset.Now;
        }
    }
}
