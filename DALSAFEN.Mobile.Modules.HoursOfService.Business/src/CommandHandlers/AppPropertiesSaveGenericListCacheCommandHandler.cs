/*
 * Copies any sequence of display-name/id items into a new list of DisplayNameAndId values, wraps
 * it with a timestamp in a DatedCache and hands it to the injected properties manager under the
 * caller's key. The driver license type and state list handlers derive from it and differ only in
 * key and command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.CommandHandlers
{
    internal class AppPropertiesSaveGenericListCacheCommandHandler
    {
        private readonly IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>> _propertiesManager;

        public AppPropertiesSaveGenericListCacheCommandHandler(IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>> propertiesManager)
        {
            _propertiesManager = propertiesManager;
        }

        public Task Save(string key, IEnumerable<IHasDisplayNameAndId> data, System.DateTimeOffset timestamp)
        {
            // Null data gives a null Value rather than an empty list, and a null element becomes
            // an entry whose DisplayName and Id are null.
            var cachedValue = new DatedCache<List<DisplayNameAndId>>
            {
                Value = data?.Select(state => new DisplayNameAndId
                {
                    DisplayName = state?.DisplayName,
                    Id = state?.Id
                }).ToList(),
                Timestamp = timestamp
            };
            
            return _propertiesManager.SaveAsync(key, cachedValue);
        }
    }
}
