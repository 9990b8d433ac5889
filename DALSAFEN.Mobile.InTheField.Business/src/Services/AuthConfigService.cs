/*
 * Picks the authentication settings that match the environment reported by the injected
 * environment manager. GetCurrentConfig reads that environment afresh on every call and returns a
 * new config object each time, so a change of environment shows on the next call. Only the Local
 * settings take an extra value, the manager's ApiInstance.
 */
using static DALSAFEN.Mobile.InTheField.Business.Config.AuthConfig;
using DALSAFEN.Mobile.InTheField.Business.Services;
using DALSAFEN.Mobile.InTheField.Common.Config;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
    class AuthConfigService : IAuthConfigService
    {
        /// <summary>
        /// Read on every call rather than cached, so the config always reflects the manager's
        /// current state.
        /// </summary>
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        public AuthConfigService(IDalsafenEnvironmentManager dalsafenEnvironmentManager)
        {
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
        }

        /// <summary>
        /// CurrentEnvironment is read again for each comparison, with Development checked first and
        /// QA last.
        /// </summary>
        public IAuthConfig GetCurrentConfig()
        {
            // Any environment other than Development, QA or Local falls through to the live settings,
            // so a new or unknown environment value gets Prod.
            if (_dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.Development)
                return new Dev();
            else if (_dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.Local)
                return new Local(_dalsafenEnvironmentManager.ApiInstance);
            else if (_dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.QA)
                return new QA();
            else 
                return new Prod();
        }
    }
}
