/*
 * Reports whether location should be tracked and raises an event when that changes.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface IShouldTrackLocation
    {
        bool ShouldTrackLocation { get; }

        event Action<bool> ShouldTrackLocationChanged;
    }
}
