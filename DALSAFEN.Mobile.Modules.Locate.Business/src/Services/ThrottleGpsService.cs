using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    /// <summary>
    /// Sets how often positions are wanted from the movement state of the latest one: while moving,
    /// as often as the location source refreshes (30 s); while stopped, every five minutes (the
    /// movement history window) or after more than 300 ft (the accuracy movement inference trusts).
    /// </summary>
    internal class ThrottleGpsService : IThrottleGpsService
    {
        private static readonly TimeSpan MovingTime = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan StoppedTime = TimeSpan.FromMinutes(5);
        private const double MovingDistance_InMeters = 0;
        private const double StoppedDistance_InMeters = 91.44;

        private readonly IInferMovementStateService _inferMovementStateService;
        private bool _moving = true;

        public ThrottleGpsService(IInferMovementStateService inferMovementStateService)
        {
            _inferMovementStateService = inferMovementStateService;
        }

        public TimeSpan MinimumTime => _moving ? MovingTime : StoppedTime;

        public double MinimumDistance_InMeters => _moving ? MovingDistance_InMeters : StoppedDistance_InMeters;

        public event EventHandler ThrottleChanged;

        /// <summary>
        /// A location that already carries its movement state keeps it; otherwise it is inferred.
        /// The limits change, and ThrottleChanged is raised, only when moving turns to stopped or back.
        /// </summary>
        public MovingState? UpdateLastLocation(ILocation lastKnownLocation)
        {
            if (lastKnownLocation == null)
            {
                return null;
            }

            var state = lastKnownLocation.Moving ?? _inferMovementStateService.InferMovementState(lastKnownLocation);
            var moving = state != MovingState.Stopped;
            if (moving != _moving)
            {
                _moving = moving;
                ThrottleChanged?.Invoke(this, EventArgs.Empty);
            }

            return state;
        }
    }
}
