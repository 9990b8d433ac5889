/*
 * Turns device location fixes from the geolocation service into LocationData in miles per hour and
 * feet, and publishes each fix newer than the stored one through NewLocationAvailable.
 * GetLastLocation and ManualRefresh check location permission first. ManualRefresh reuses the last
 * known fix while it is fresh and accurate enough; otherwise it requests a new fix and falls back
 * to lowest accuracy. StartAsync runs a loop that calls ManualRefresh and times each wait to end
 * when the current fix reaches MaximumExpectedLocationAge; StopAsync signals that loop to exit.
 * The static _lastPosition is shared by all instances and is the reference point for the heading
 * and speed that Convert infers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.Locate.App.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;

using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.Locate.App.Services
{
	public class XamarinEssentialsLocationSourceService : ILocationSourceService, IBackgroundService
	{
		/// <summary>
		/// Factors applied in Convert: metres per second to miles per hour, and metres to feet.
		/// </summary>
		private const double MetersPerSecond_To_MilesPerHour = 2.23694, Meters_To_Feet = 3.28084;
		/// <summary>
		/// Static, so it serialises StartAsync and StopAsync across every instance.
		/// </summary>
		private static readonly object _threadLock = new object();

        /// <summary>
        /// The most recently processed fix, shared by all instances. Incoming fixes are compared
        /// with it by Timestamp, and Convert measures heading and speed against it.
        /// </summary>
        internal static LocationData _lastPosition;

		private readonly IXamarinEssentialsGeolocationService _geolocationService;
		private readonly IInferMovementStateService _inferMovementStateService;
		private readonly IPermissionManager _permissionsManager;

		/// <summary>
		/// Replaced on each StartAsync, so StopAsync signals only the loop started last.
		/// </summary>
		private ManualResetEvent _abortRefreshLoop = new ManualResetEvent(false);
        /// <summary>
        /// Null means stopped. StopAsync clears it without waiting for the loop to exit.
        /// </summary>
        private Task _refreshLoopTask;

		/// <summary>
		/// Compared against the converted Accuracy in feet, and mapped to a request level by
		/// GetExpectedAccuracy.
		/// </summary>
		public double ExpectedAccuracyInFeet { get; set; } = 500;

		public TimeSpan MaximumExpectedLocationAge { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Seconds view of the same TimeSpan; setting 45 makes the age limit 45 seconds.
        /// </summary>
        public double MaximumExpectedLocationAge_InSeconds
        {
            get { return MaximumExpectedLocationAge.TotalSeconds; }
            set { MaximumExpectedLocationAge = TimeSpan.FromSeconds(value); }
        }

		public bool IsRunning => _refreshLoopTask != null;

		public event Action<ILocation> NewLocationAvailable;

		public XamarinEssentialsLocationSourceService(IXamarinEssentialsGeolocationService geolocationService, 
		                                              IInferMovementStateService inferMovementStateService,
		                                              IPermissionManager permissionsManager)
		{
			_geolocationService = geolocationService;
			_inferMovementStateService = inferMovementStateService;
			_permissionsManager = permissionsManager;
		}

		/// <summary>
		/// Returns null when permission is missing, when the service has no fix, or on any
		/// exception. The returned object comes from a separate Convert call, not from
		/// _lastPosition, so it lacks the Moving value that ProcessNewLocation sets.
		/// </summary>
		public async Task<ILocation> GetLastLocation()
		{
			try
			{
				if (!await CheckLocationPermissionAsync())
				{
					Log.Verbose("Lacking location permission, can't access last known location");
					return null;
				}

				var lastLoc = await _geolocationService.GetLastKnownLocationAsync();
				if (lastLoc != null)
				{
					// A fix with an equal or older timestamp is returned but not published again.
					if (_lastPosition == null || lastLoc?.Timestamp > _lastPosition?.Timestamp)
                        ProcessNewLocation(lastLoc);
                    
					return Convert(lastLoc);
 				}
                Log.Verbose("GetLastKnownLocationAsync() returned null");
			}
			catch(Xamarin.Essentials.PermissionException pex)
			{
                Log.Info(pex.ToString());
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			return null;
		}

        /// <summary>
        /// Falls back to lastKnown, possibly null, when the cached fix is good enough or when an
        /// exception occurs after GetLastLocation.
        /// </summary>
        public async Task<ILocation> ManualRefresh()
        {
            var lastKnown = await GetLastLocation();
            try
            {
                // With the defaults, a fix 40 s old (over 30 s) or one with 600 ft accuracy (over
                // 500 ft) triggers a new request. A null Accuracy fails the comparison and counts
                // as accurate enough.
                if (lastKnown == null ||
                    (DateTimeOffset.UtcNow - lastKnown?.Timestamp) > MaximumExpectedLocationAge ||
                    lastKnown?.Accuracy > ExpectedAccuracyInFeet)
                {
                    if (!await CheckLocationPermissionAsync())
                    {
                        Log.Verbose("Lacking location permission, can't request location");
                        return null;
                    }

                    var accuracy = GetExpectedAccuracy();
                    // The timeout is 60% of the age limit, 18 s at the default 30 s. The fallback
                    // at 30% adds 9 s, so both attempts together stay under the limit.
                    var request = new GeolocationRequest(accuracy, TimeSpan.FromMilliseconds(MaximumExpectedLocationAge.TotalMilliseconds * 0.6));
                    var loc = await _geolocationService.GetLocationAsync(request);
                    if (loc == null)
                    {
                        Log.Verbose("Failed to get high accuracy location within allowed time");
                        accuracy = GeolocationAccuracy.Lowest;
                        request = new GeolocationRequest(accuracy, TimeSpan.FromMilliseconds(MaximumExpectedLocationAge.TotalMilliseconds * 0.3));
                        loc = await _geolocationService.GetLocationAsync(request);
                    }

                    if (loc != null)
                    {
                        // If the service returns data older than the stored fix, the stored newer
                        // fix is returned instead.
                        if (_lastPosition == null || loc?.Timestamp > _lastPosition?.Timestamp)
                            ProcessNewLocation(loc);
                        else Log.Info($"Geolocation.GetLocationAsync() returned old data from {loc?.Timestamp}");

                        return _lastPosition;
                    }

                    Log.Info("Geolocation.GetLocationAsync() returned NULL");
                    return null;
                }

                Log.Verbose("Last known location is recent and accurate enough, not making a new request");
            }
            catch (Xamarin.Essentials.PermissionException pex)
            {
                Log.Info(pex.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

			return lastKnown;
        }

		public Task StartAsync()
		{
			lock (_threadLock)
			{
				if (_refreshLoopTask == null)
				{
					// Each loop gets its own event, so a Stop and Start before an old loop wakes
					// cannot leave that loop running beside the new one.
					var abortRefreshLoop = _abortRefreshLoop = new ManualResetEvent(false);
					// LongRunning because the loop blocks its thread on WaitOne between refreshes.
					_refreshLoopTask = Task.Factory.StartNew(() => RefreshLocationLoop(abortRefreshLoop), TaskCreationOptions.LongRunning);
					Log.Debug($"{nameof(XamarinEssentialsLocationSourceService)}.StartAsync() started refresh loop");
				}
				else Log.Debug($"{nameof(XamarinEssentialsLocationSourceService)}.StartAsync() was called, but already running");
			}
            return Task.CompletedTask;
		}

		public Task StopAsync()
		{
			lock (_threadLock)
			{
				// The event is set even when nothing is running. A loop already inside a refresh
				// finishes that pass and exits at its next WaitOne.
				_abortRefreshLoop.Set();
				if (_refreshLoopTask != null)
				{
					_refreshLoopTask = null;
					Log.Debug($"{nameof(XamarinEssentialsLocationSourceService)}.StopAsync() ending refresh loop");
				}
			}
            return Task.CompletedTask;
		}

        /// <summary>
        /// Either LocationAlways or LocationWhenInUse being granted is enough; WhenInUse is queried
        /// only when Always is not granted.
        /// </summary>
        async Task<bool> CheckLocationPermissionAsync()
        {
            var hasPermission = await _permissionsManager.CheckStatusAsync<Permissions.LocationAlways>() == PermissionStatus.Granted;
            if (!hasPermission)
                hasPermission = await _permissionsManager.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;

            return hasPermission;
        }

        /// <summary>
        /// Convert runs before _lastPosition is replaced, so heading, speed and movement state are
        /// all worked out against the previous fix.
        /// </summary>
        internal void ProcessNewLocation(Location original)
        {
            Log.Verbose($"Saw location update from {original.Timestamp} at {original.Latitude}, " + 
                        $"{original.Longitude} within {original.Accuracy:0.0} meters");

            var newLoc = Convert(original);
            newLoc.Moving = _inferMovementStateService.InferMovementState(newLoc);
			_lastPosition = newLoc;
            NewLocationAvailable?.Invoke(_lastPosition);
        }

		async void RefreshLocationLoop(ManualResetEvent abortRefreshLoop)
		{
			// The first wait is the full age limit, so the first refresh comes one period after
			// start, not at once.
			var waitDuration = MaximumExpectedLocationAge;
			try
			{
				while (!abortRefreshLoop.WaitOne(waitDuration))
				{
					try
					{
						var gotLocation = await ManualRefresh();
						if (gotLocation != null)
						{
                            var age = (DateTimeOffset.UtcNow - gotLocation.Timestamp).TotalSeconds;
							// The wait lasts until the fix goes stale. For example, a fix 10 s old
							// under a 30 s limit gives a 20 s wait.
							waitDuration = MaximumExpectedLocationAge.Subtract(TimeSpan.FromSeconds(age));
						}
						else 
						{
							Log.Info($"{nameof(XamarinEssentialsLocationSourceService)}.RefreshLocationLoop() didn't find location data");
							waitDuration = MaximumExpectedLocationAge;
						}
					}
					catch (Exception ex)
					{
						Log.Error(ex);
					}
					finally
					{
						// A fix older than the limit gives a negative wait, and a future timestamp
						// gives one longer than the limit; both reset to the full limit. After an
						// exception the previous wait is reused.
						if (waitDuration < TimeSpan.Zero || waitDuration > MaximumExpectedLocationAge)
							waitDuration = MaximumExpectedLocationAge;

						Log.Verbose($"Waiting {waitDuration.TotalSeconds:0.00} seconds before checking for location data again");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{nameof(XamarinEssentialsLocationSourceService)}.RefreshLocationLoop() threw an exception");
			}
			Log.Info($"Exiting RefreshLocationLoop()");
		}

		/// <summary>
		/// Thresholds are in feet; the default 500 falls under 1640 and requests Medium.
		/// </summary>
		private GeolocationAccuracy GetExpectedAccuracy()
		{
			if (ExpectedAccuracyInFeet < 32)
				return GeolocationAccuracy.Best;

			if (ExpectedAccuracyInFeet < 328)
				return GeolocationAccuracy.High;
			
			if (ExpectedAccuracyInFeet < 1640)
				return GeolocationAccuracy.Medium;
			
			if (ExpectedAccuracyInFeet < 9842)
				return GeolocationAccuracy.Low;
			
			return GeolocationAccuracy.Lowest;
		}

		/// <summary>
		/// A null position yields zero coordinates, null measurements and a DateTimeOffset.MinValue
		/// timestamp.
		/// </summary>
		private LocationData Convert(Location position)
		{
			return Convert(position?.Latitude,
						   position?.Longitude,
						   position?.Timestamp ?? DateTimeOffset.MinValue,
						   position?.Altitude,
						   position?.Speed,
						   position?.Accuracy,
						   position?.VerticalAccuracy,
						   position?.Course);
		}

        /// <summary>
        /// Initial great-circle bearing from a to b in degrees clockwise from north. Adding 2π
        /// before the modulo turns a negative Atan2 result into the 0 to 360 range.
        /// </summary>
        public static double Bearing(LocationData a, double bLatitude, double bLongitude)
        {
            var y = Math.Cos(DegreesToRadians(a.Latitude)) * Math.Sin(DegreesToRadians(bLatitude)) - Math.Sin(DegreesToRadians(a.Latitude)) * Math.Cos(DegreesToRadians(bLatitude)) * Math.Cos(DegreesToRadians(bLongitude - a.Longitude));
            return (Math.Atan2(Math.Sin(DegreesToRadians(bLongitude - a.Longitude)) * Math.Cos(DegreesToRadians(bLatitude)), y) + 2 * Math.PI) % (2 * Math.PI) * (180 / Math.PI);
        }

        public static double DegreesToRadians(double angle)
        {
            return angle * Math.PI / 180;
        }

        /// <summary>
        /// Haversine central angle between the two points, scaled by 2.0902e+07, divided by the
        /// seconds between the timestamps and scaled by 0.681818. Abs keeps the result positive
        /// when b is earlier than a.
        /// </summary>
        public virtual double GetMilesPerHour(double aLatitude, double aLongitude, DateTimeOffset aTimestamp, LocationData b)
        {
            var radianAlat = DegreesToRadians(aLatitude);
            var radianAlong = DegreesToRadians(aLongitude);
            var radianBlat = DegreesToRadians(b.Latitude);
            var deltalong = DegreesToRadians(b.Longitude) - radianAlong;

            var a = Math.Pow(Math.Sin((radianBlat - radianAlat) / 2), 2) + Math.Cos(radianAlat) * Math.Cos(radianBlat) * Math.Pow(Math.Sin(deltalong / 2), 2);
            var distance = 2.0902e+07 * (2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));

            var timespan = b.Timestamp - aTimestamp;            
            var distance_mph = distance / timespan.TotalSeconds * 0.681818;
            
            return Math.Abs(distance_mph);
        }

        private LocationData Convert(double? latitude, double? longitude, 
		                             DateTimeOffset timestamp, double? altitude, 
		                             double? speed = null, double? horizontalAccuracy = null, double? verticalAccuracy = null, double? inferedBearing = null)
		{
			// Null inputs stay null through these lifted multiplications.
			speed = speed * MetersPerSecond_To_MilesPerHour;
			altitude = altitude * Meters_To_Feet;
			horizontalAccuracy = horizontalAccuracy * Meters_To_Feet;
			verticalAccuracy = verticalAccuracy * Meters_To_Feet;

			// A heading is inferred only when the source gave none, the position changed, and the
			// stored fix is under five minutes older.
			if (_lastPosition != null &&
				!inferedBearing.HasValue &&
				(_lastPosition.Latitude != latitude ||
				 _lastPosition.Longitude != longitude) && 
				timestamp - _lastPosition.Timestamp < TimeSpan.FromMinutes(5))
			{
				inferedBearing = Bearing(_lastPosition, latitude ?? 0, longitude ?? 0);
			}

            // A speed is inferred only when the reported speed is missing or not positive and the
            // accuracy is under 700 ft. A null accuracy fails that comparison and blocks
            // inference. The move and five-minute rules match the heading case.
            if (_lastPosition != null &&
                (speed <= 0 || !speed.HasValue) &&
                horizontalAccuracy < 700 &&
                (_lastPosition.Latitude != latitude ||
                    _lastPosition.Longitude != longitude) &&
                timestamp - _lastPosition.Timestamp < TimeSpan.FromMinutes(5))
            {
                speed = GetMilesPerHour(latitude ?? 0, longitude ?? 0, timestamp, _lastPosition);
            }

			// Negative reported speeds are dropped to null instead of being kept.
			if (speed < 0) speed = null;
            
			return new LocationData
			{
				Latitude = latitude ?? 0,
				Longitude = longitude ?? 0,
                Altitude = altitude,
				Timestamp = timestamp,
				Accuracy = horizontalAccuracy,
                VerticalAccuracy = verticalAccuracy,
                Speed = speed,
				Heading = inferedBearing,
			};
		}
	}
}
