/*
 * Shared loader for display-name and id lists cached in application properties. It reads the dated
 * cache stored under a key and rewraps it as the interface-typed cache that the query handlers
 * return.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.QueryHandlers
{
    internal class AppPropertiesGetGenericListCacheQueryHandler
    {
        private readonly IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>> _propertiesManager;
        public AppPropertiesGetGenericListCacheQueryHandler(IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>> propertiesManager)
        {
            _propertiesManager = propertiesManager;
        }

        public async Task<IDatedCache<IEnumerable<IHasDisplayNameAndId>>> Load(string key)
        {
            var result = await _propertiesManager.LoadAsync(key);
            // A missing entry resolves to null, not to an empty list. Otherwise the list and its
            // stored timestamp are carried into the returned cache.
            if (result != null)
                return new DatedCache<IEnumerable<IHasDisplayNameAndId>>
                {
                    Value = result.Value,
                    Timestamp = result.Timestamp
                };
            return null;

        }
    }
}
