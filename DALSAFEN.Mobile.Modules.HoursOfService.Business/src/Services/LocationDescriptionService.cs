/*
 * Fills in a readable "locality, admin area" description for driver log entries that have
 * coordinates but no description, using reverse geocoding. Each successful lookup is stored in an
 * in-memory list that is shared across calls and locked on the list itself. Before calling the
 * geocoding service, a lookup checks that list for an entry within MaxCacheDistanceMiles.
 * PurgeHistory removes entries older than MaxHistoryAge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
#nullable enable
    internal class LocationDescriptionService : ILocationDescriptionService, IPurgeHistoryService
    {
        private readonly IGeocodingService _geocodingService;
        /// <summary>
        /// Every access locks on this list instance, so it must stay the same object for the
        /// locking to work.
        /// </summary>
        private List<CachedDescription> _geocodeCache = new List<CachedDescription>();

        /// <summary>
        /// The limit is inclusive and is compared against the distance computed in miles in
        /// CheckCache.
        /// </summary>
        public double MaxCacheDistanceMiles { get; set; } = 0.25;
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromHours(12);

        public LocationDescriptionService(IGeocodingService geocodingService)
        {
            _geocodingService = geocodingService;
        }

        private class CachedDescription
        {
            public string? Description { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            /// <summary>
            /// This is set from the local clock when the entry is created, and PurgeHistory
            /// measures age from it.
            /// </summary>
            public DateTimeOffset Timestamp { get; set; }

            public CachedDescription(string? description, double latitude, double longitude)
            {
                Description = description;
                Latitude = latitude;
                Longitude = longitude;
                Timestamp = DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// The entry is returned unchanged when it is null, already has a description, has no
        /// usable position, or was entered by the user.
        /// </summary>
        public async Task<IDriverLogEntry?> SetLocationDescriptionAsNeeded(IDriverLogEntry? driverLogEntry)
        {
            if (string.IsNullOrEmpty(driverLogEntry?.LocationDescription))
            {
                // Coordinates of exactly (0, 0) count as no position, and a null entry also gives
                // 0 here, so it is skipped.
                if ((driverLogEntry?.Latitude ?? 0) != 0 || (driverLogEntry?.Longitude ?? 0) != 0)
                {
                    if (driverLogEntry?.LocationDescriptionSource != HosLocationDescriptionSource.UserEntered)
                    {
                        // If the lookup finds nothing, this assigns null, and the description
                        // stays empty.
                        driverLogEntry!.LocationDescription = await GetFormattedLocationDescription((double)driverLogEntry!.Latitude.GetValueOrDefault(), (double)driverLogEntry!.Longitude.GetValueOrDefault());
                    }
                }
            }
            return driverLogEntry;
        }

        public async Task<string?> GetFormattedLocationDescription(double latitude, double longitude)
        {
            var cachedDescription = CheckCache(latitude, longitude);
            if(!string.IsNullOrEmpty(cachedDescription))
            {
                DALSAFEN.Shared.Mobile.Framework.Services.Log.Verbose($"LocationDescriptionService - location was close enough to cached location, using cached description");
                return cachedDescription;
            }

            var location = new Xamarin.Essentials.Location(latitude, longitude);
            var placemarks = await _geocodingService.GetPlacemarksAsync(location);
            // Only the first placemark with a non-empty Locality is used; if none qualifies,
            // placemark is null and description is just ", ".
            var placemark = placemarks?.Where(res => !string.IsNullOrEmpty(res.Locality)).FirstOrDefault();
            var description = placemark?.Locality + ", " + placemark?.AdminArea;
            // ", " alone is 2 characters, so a length over 3 means at least one of Locality or
            // AdminArea came back; an empty-handed lookup gives null and is never cached.
            if (description.Length > 3)
            {
                lock (_geocodeCache)
                {
                    _geocodeCache.Add(new CachedDescription(description, latitude, longitude));
                }
            }
            // This gives null when no placemark qualified, rather than the bare separator.
            return placemark == null ? null : description;
        }

        public string? CheckCache(double latitude, double longitude)
        {
            IEnumerable<CachedDescription>? caches = null;
            // lock very briefly while copying the cache
            lock (_geocodeCache)
            {
                // A cheap box filter keeps only entries within one degree on both axes before the
                // exact distance is computed.
                caches = _geocodeCache?.Where(cache => Math.Abs(cache.Latitude-latitude) < 1 && Math.Abs(cache.Longitude-longitude) < 1).ToArray();
            }

            if(caches.Any())
            {
                // With the default 0.25-mile limit, an entry 0.1 miles away is returned, while an
                // entry whose closest distance is 0.3 miles gives null.
                var closest = caches.OrderBy(cache => GetDistanceInMiles(cache.Latitude, cache.Longitude, latitude, longitude)).FirstOrDefault();
                if(GetDistanceInMiles(closest!.Latitude, closest!.Longitude, latitude, longitude) <= MaxCacheDistanceMiles)
                {
                    return closest.Description;
                }
            }
            return null;
        }

        public double GetDistanceInMiles(double location1_Latitude, double location1_Longitude, double location2_Latitude, double location2_Longitude)
        {
            var location1 = new Xamarin.Essentials.Location(location1_Latitude, location1_Longitude);
            var location2 = new Xamarin.Essentials.Location(location2_Latitude, location2_Longitude);
            // The result is the surface distance between the two points, in miles.
            var distanceInMiles = Xamarin.Essentials.Location.CalculateDistance(location1, location2, Xamarin.Essentials.DistanceUnits.Miles);
            return distanceInMiles;
        }
        public Task PurgeHistory()
        {
            // not concerned with cache size / purge now
            // but do keep it clean
            lock (_geocodeCache)
            {
                // The comparison is strict, so with the default of 12 hours an entry exactly 12
                // hours old is kept and one 13 hours old is removed.
                _geocodeCache.RemoveAll(cache => DateTimeOffset.Now - cache.Timestamp > MaxHistoryAge);
            }
            return Task.CompletedTask;
        }
    }
}
