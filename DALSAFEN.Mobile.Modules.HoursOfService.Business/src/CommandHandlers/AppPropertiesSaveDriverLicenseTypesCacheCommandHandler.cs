/*
 * Handles the driver license types command by passing its license type list and timestamp to the
 * inherited list-cache Save under a fixed key, and completes when that save's task completes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Framework = DALSAFEN.Shared.Mobile.Framework;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.CommandHandlers
{
    internal class AppPropertiesSaveDriverLicenseTypesCacheCommandHandler : AppPropertiesSaveGenericListCacheCommandHandler, Framework.Common.Commands.ILocalCommandHandler<SaveDriverLicenseTypesCacheCommand>
    {
        internal const string DRIVER_LICENSE_TYPE_CACHE_KEY = "DALSAFEN.Mobile.Modules.HoursOfService.Business.SaveDriverLicenseTypeCacheKey";
        
        public AppPropertiesSaveDriverLicenseTypesCacheCommandHandler(IApplicationPropertiesManager <DatedCache<List<DisplayNameAndId>>> propertiesManager) : base(propertiesManager)
        {
        }

        public async Task HandleAsync(SaveDriverLicenseTypesCacheCommand command)
        {
            // A null command saves nothing, but a null DriverLicenseTypes list is still saved, as
            // a cache whose Value is null.
            if (command != null)
            {
                await Save(DRIVER_LICENSE_TYPE_CACHE_KEY, command.DriverLicenseTypes, command.Timestamp);
            }
        }
    }
}
