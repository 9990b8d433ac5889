/*
 * Loads and saves a TInstance by key; loading is offered both asynchronously and synchronously.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IApplicationPropertiesManager<TInstance>
    {
        Task<TInstance> LoadAsync(string key);
        TInstance Load(string key);

        Task SaveAsync(string key, TInstance instance);
    }
}
