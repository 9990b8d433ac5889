/*
 * Answers the driver-license-types query from application properties. It loads the cached
 * display-name and id list stored under a fixed key through the shared base loader, and the result
 * is null when nothing has been saved.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.QueryHandlers
{
    internal class AppPropertiesGetDriverLicenseTypesQueryHandler : AppPropertiesGetGenericListCacheQueryHandler,
        ILocalQueryHandler<GetDriverLicenseTypesQuery, IDatedCache<IEnumerable<IHasDisplayNameAndId>>>
    {
        public AppPropertiesGetDriverLicenseTypesQueryHandler(IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>> propertiesManager) : base(propertiesManager)
        {
        }

        public Task<IDatedCache<IEnumerable<IHasDisplayNameAndId>>> HandleAsync(GetDriverLicenseTypesQuery query)
        {
            // The key must match exactly the one the list was saved under, or Load finds nothing
            // and resolves to null.
            return Load("DALSAFEN.Mobile.Modules.HoursOfService.Business.SaveDriverLicenseTypeCacheKey");
        }
    }
}
