/*
 * Synchronizes one module's data asynchronously.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IModuleDataSyncService
    {
        Task SyncDataAsync();
    }
}
