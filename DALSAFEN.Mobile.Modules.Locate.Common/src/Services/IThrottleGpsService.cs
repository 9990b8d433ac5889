/*
 * GPS throttle exposing a minimum time and distance and raising ThrottleChanged; each location
 * update may yield a movement state.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IThrottleGpsService
    {
        TimeSpan MinimumTime { get; }
        double MinimumDistance_InMeters { get; }
        event EventHandler ThrottleChanged;
        MovingState? UpdateLastLocation(ILocation lastKnownLocation);
    }
}
