/*
 * Service contract that returns the IAuthConfig currently in effect.
 */
using DALSAFEN.Mobile.InTheField.Common.Config;

namespace DALSAFEN.Mobile.InTheField.Common.Services
{
    public interface IAuthConfigService
    {
        IAuthConfig GetCurrentConfig();
    }
}
