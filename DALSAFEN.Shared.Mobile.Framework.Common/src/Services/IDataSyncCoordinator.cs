/*
 * Background sync coordinator with a settable interval and a single on-demand run.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IDataSyncCoordinator : IBackgroundService
    {
        TimeSpan Interval { get; set; }
        Task RunOnceAsync();
    }
}
