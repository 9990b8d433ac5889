/*
 * Keeps short-lived in-memory caches of engine readings and vehicle locations, and answers queries
 * by asset id for the newest entry, optionally at or before a given time. Record calls run on
 * background tasks, append one entry and prune anything older than ten minutes. Each cache list is
 * locked on itself for every read and write. Queries copy the matching entries under the lock,
 * then filter and sort that copy outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class VehicleGatewayDataService : IVehicleGatewayDataService
    {
        public Task RecordEngineReading(IMotorCarrierVehicle vehicle, IEngineControlModuleReading readingData)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_ecmCache)
                {
                    _ecmCache.Add(new DomainEngineControlModuleReading(vehicle, readingData));
                    // Pruning happens only here, so stale readings stay until the next record
                    // call. Age is measured against the local clock: an entry stamped 11 minutes
                    // ago is dropped, one stamped 9 minutes ago is kept.
                    _ecmCache.RemoveAll(reading => (DateTimeOffset.Now - reading.Timestamp) > _cacheMaxAge);
                }
            });
        }

        public Task RecordLocation(IMotorCarrierVehicle vehicle, ILocation location)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_locationCache)
                {
                    _locationCache.Add(new DomainAssetLocation(vehicle, location));
                    _locationCache.RemoveAll(reading => (DateTimeOffset.Now - reading.Timestamp) > _cacheMaxAge);
                }
            });
        }

        public IHosVehicleLocation GetLastKnownLocation(int assetId, DateTimeOffset? asOfTimestamp = null)
        {
            IEnumerable<IHosVehicleLocation> results = null;

            lock (_locationCache)
            {
                // ToArray copies the matches while the lock is held, so the later filtering and
                // sorting never walk the live list while another task adds or removes entries.
                results = _locationCache?.Where(reading => reading.AssetId == assetId)?.ToArray();
            }

            if (asOfTimestamp != null)
            {
                results = results?.Where(reading => reading.Timestamp <= asOfTimestamp.Value);
            }

            // Sorting oldest to newest and taking the last entry gives the newest one at or before
            // asOfTimestamp; if nothing matches, the result is null.
            return results?.OrderBy(reading => reading.Timestamp)?.LastOrDefault();
        }

        public IEngineControlModuleReading GetLastKnownEngineReading(int assetId, DateTimeOffset? asOfTimestamp = null)
        {
            IEnumerable<IEngineControlModuleReading> results = null;

            lock (_ecmCache)
            {
                results = _ecmCache?.Where(reading => reading.AssetId == assetId)?.ToArray();
            }
            if (asOfTimestamp != null)
            {
                // The cutoff is inclusive, so a reading stamped exactly at asOfTimestamp still
                // counts.
                results = results?.Where(reading => reading.Timestamp <= asOfTimestamp.Value);
            }
            return results?.OrderBy(reading => reading.Timestamp)?.LastOrDefault();
        }

        public IEnumerable<IEngineControlModuleReading> GetAllEngineReadings(IMotorCarrierVehicle vehicle) =>
            GetAllEngineReadings(vehicle?.Id ?? 0);

        public IEnumerable<IEngineControlModuleReading> GetAllEngineReadings(int vehicleId)
        {
            IEnumerable<IEngineControlModuleReading> results = null;
            lock (_ecmCache)
            {
                results = _ecmCache?.Where(reading => reading.AssetId == vehicleId)?.ToArray();
            }
            // With no matches this is an empty array, not null.
            return results;
        }

        private List<DomainEngineControlModuleReading> _ecmCache = new List<DomainEngineControlModuleReading>();
        private List<DomainAssetLocation> _locationCache = new List<DomainAssetLocation>();
        private TimeSpan _cacheMaxAge = TimeSpan.FromMinutes(10);
    }
}
