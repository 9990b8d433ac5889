/*
 * Background service that can be started and stopped asynchronously.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services.Background
{
    public interface IBackgroundService
    {
        Task StartAsync();
        Task StopAsync();
    }
}
