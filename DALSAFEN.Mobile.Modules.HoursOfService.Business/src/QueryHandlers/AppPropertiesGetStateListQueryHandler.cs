/*
 * Answers the state-list query from application properties by loading the cached display-name and
 * id list stored under a fixed key through the shared base loader.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.QueryHandlers
{
    internal class AppPropertiesGetStateListQueryHandler : AppPropertiesGetGenericListCacheQueryHandler,
        ILocalQueryHandler<IGetStateListQuery, IDatedCache<IEnumerable<IHasDisplayNameAndId>>>
    {
        public AppPropertiesGetStateListQueryHandler(IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>> propertiesManager) : base(propertiesManager)
        {
        }

        public Task<IDatedCache<IEnumerable<IHasDisplayNameAndId>>> HandleAsync(IGetStateListQuery query)
        {
            // A key that differs from the one the list was saved under makes Load resolve to null.
            return Load("DALSAFEN.Mobile.Modules.HoursOfService.Business.SaveStateListCacheKey");
        }
    }
}
