using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Tests.Locate
{
    /// <summary>The phone's battery (Locate.App's BatteryInfo reads it on the device).</summary>
    internal sealed class PhoneBattery : IBatteryInfo
    {
        public double ChargePercent { get; set; } = 0.8;
    }

    /// <summary>The phone's location-mode listener (the Droid project on Android): location services on.</summary>
    internal sealed class PhoneLocationMode : ILocationModeChangeListener
    {
        public event EventHandler LocationModeChanged;

        public bool LocationServiceIsAvailable { get; set; } = true;

        public bool CanDetectLocationServiceWithoutPermission => true;

        public bool IsListening { get; private set; }

        public void StartListening() => IsListening = true;

        public void StopListening() => IsListening = false;
    }

    /// <summary>
    /// The phone's GPS as the locate location source hands it on (Locate.App on the device): each fix the
    /// host gives gets its movement state inferred and is raised as a new location.
    /// </summary>
    internal sealed class PhoneGps : ILocationSourceService
    {
        private ILocation _last;

        public event Action<ILocation> NewLocationAvailable;

        public IInferMovementStateService InferMovementState { get; set; }

        public bool IsRunning { get; private set; }

        public Task StartAsync()
        {
            IsRunning = true;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            IsRunning = false;
            return Task.CompletedTask;
        }

        public Task<ILocation> GetLastLocation() => Task.FromResult(_last);

        public Task<ILocation> ManualRefresh() => Task.FromResult(_last);

        public void Fix(double latitude, double longitude, double speedInMph, DateTimeOffset timestamp)
        {
            var fix = new Position { Latitude = latitude, Longitude = longitude, Speed = speedInMph, Accuracy = 30, Timestamp = timestamp };
            InferMovementState.InferMovementState(fix);
            _last = fix;
            if (IsRunning)
                NewLocationAvailable?.Invoke(fix);
        }

        private sealed class Position : ILocation, IEditableMovingState
        {
            public double? Accuracy { get; set; }
            public double? VerticalAccuracy { get; set; }
            public MovingState? Moving { get; set; }
            public double? Altitude { get; set; }
            public double? Heading { get; set; }
            public double Longitude { get; set; }
            public double Latitude { get; set; }
            public DateTimeOffset Timestamp { get; set; }
            public double? Speed { get; set; }
        }
    }
}
