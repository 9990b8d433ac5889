using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common
{
    public static class Constants
    {
        /// <summary>
        /// True when the signed-in user may use the hours-of-service module.
        /// </summary>
        public static bool CurrentUserHas_HOS_Access(ISecurityContextAccessor securityContextAccessor)
        {
            return securityContextAccessor?.GetAuthorizedModules()?.Any(module => module?.ScopeName == "hos:module") ?? false;
        }
    }
}
