/*
 * Background service contract for a location source. It pushes each new ILocation through an
 * event, reports whether it is running, and returns either the last known location or a freshly
 * requested one.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface ILocationSourceService : IBackgroundService
    {
        event Action<ILocation> NewLocationAvailable;

        bool IsRunning { get; }
        Task<ILocation> GetLastLocation();
        Task<ILocation> ManualRefresh();
    }
}
