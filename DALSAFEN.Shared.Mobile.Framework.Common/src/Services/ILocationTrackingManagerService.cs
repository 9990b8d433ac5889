/*
 * Reports whether location is being tracked and raises an event when that changes.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface ILocationTrackingManagerService
    {
        bool IsTrackingLocation { get; }

        event Action<bool> LocationTrackingStatusChanged;
    }
}
