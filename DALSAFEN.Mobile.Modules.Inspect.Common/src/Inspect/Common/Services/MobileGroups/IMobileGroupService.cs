/*
 * Declares one async read that returns the cached mobile groups as an enumerable of IMobileGroup.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.MobileGroups
{
    public interface IMobileGroupService
    {
        Task<IEnumerable<IMobileGroup>> GetCachedMobileGroupsAsync();
    }
}
