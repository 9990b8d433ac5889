/*
 * Handles the state list command by saving its state list and timestamp through the inherited
 * list-cache Save under the state list key.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Framework = DALSAFEN.Shared.Mobile.Framework;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.CommandHandlers
{
    internal class AppPropertiesSaveStateListCacheCommandHandler : AppPropertiesSaveGenericListCacheCommandHandler, Framework.Common.Commands.ILocalCommandHandler<ISaveStateListCacheCommand>
    {
        /// <summary>
        /// The string differs from the driver license type key, so the two handlers never save
        /// under the same key.
        /// </summary>
        internal const string STATE_LIST_CACHE_KEY = "DALSAFEN.Mobile.Modules.HoursOfService.Business.SaveStateListCacheKey";
        
        public AppPropertiesSaveStateListCacheCommandHandler(IApplicationPropertiesManager<Common.Models.DatedCache<System.Collections.Generic.List<Common.Models.DisplayNameAndId>>> propertiesManager) : base(propertiesManager)
        {
        }

        public async Task HandleAsync(ISaveStateListCacheCommand command)
        {
            // A null command is skipped, so nothing is saved and the returned task simply
            // completes.
            if (command != null)
            {
                await Save(STATE_LIST_CACHE_KEY, command.StateList, command.Timestamp);
            }
        }
    }
}
