using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
    internal class ServiceUriProvider : IServiceUriProvider
    {
        /// <summary>
        /// The Development, QA and Local entries hold a {0} placeholder that AuthServer fills with
        /// ApiInstance, so each of those stages can address numbered instances (Local: the port of the
        /// server on this machine); Staging and Production have none, so ApiInstance has no effect there.
        /// </summary>
        private static readonly Dictionary<DalsafenEnvironment, string> AuthServerMap = new Dictionary<DalsafenEnvironment, string>
        {
            { DalsafenEnvironment.Development, "https://auth{0}.dev.fleetsuite.example" },
            { DalsafenEnvironment.QA, "https://auth{0}.qa.fleetsuite.example" },
            { DalsafenEnvironment.Staging, "https://auth-staging.fleetsuite.example" },
            { DalsafenEnvironment.Production, "https://auth.fleetsuite.example" },
            { DalsafenEnvironment.Local, "http://localhost:508{0}" },
        };
        private static readonly Dictionary<DalsafenEnvironment, string> ApiServerMap = new Dictionary<DalsafenEnvironment, string>
        {
            { DalsafenEnvironment.Development, "https://api{0}.dev.fleetsuite.example" },
            { DalsafenEnvironment.QA, "https://api{0}.qa.fleetsuite.example" },
            { DalsafenEnvironment.Staging, "https://api-staging.fleetsuite.example" },
            { DalsafenEnvironment.Production, "https://api.fleetsuite.example" },
            { DalsafenEnvironment.Local, "http://localhost:508{0}" },
        };
        private static readonly Dictionary<DalsafenEnvironment, string> ImageServerMap = new Dictionary<DalsafenEnvironment, string>
        {
            { DalsafenEnvironment.Development, "https://cdn.dev.fleetsuite.example" },
            { DalsafenEnvironment.QA, "https://cdn.qa.fleetsuite.example" },
            { DalsafenEnvironment.Staging, "https://cdn.fleetsuite.example" },
            { DalsafenEnvironment.Production, "https://cdn.fleetsuite.example" },
            { DalsafenEnvironment.Local, "http://localhost:508{0}" },
        };
        private readonly IDalsafenEnvironmentManager _environmentManager;

        /// <summary>
        /// Every map must carry a key for each environment in use: a missing CurrentEnvironment
        /// throws KeyNotFoundException on each read, not at construction.
        /// </summary>
        public string AuthServer => string.Format(AuthServerMap[_environmentManager.CurrentEnvironment], _environmentManager.ApiInstance);

        public string ApiServer => string.Format(ApiServerMap[_environmentManager.CurrentEnvironment], _environmentManager.ApiInstance);

        /// <summary>
        /// Only the Local image host has a placeholder, and Staging shares the Production host.
        /// </summary>
        public string ImageServer => string.Format(ImageServerMap[_environmentManager.CurrentEnvironment], _environmentManager.ApiInstance);

        /// <summary>
        /// This host is the same for every environment and uses plain http.
        /// </summary>
        public string LocationApiServer => "http://tracker.trackhost.example";

        public ServiceUriProvider(IDalsafenEnvironmentManager environmentManager)
        {
            _environmentManager = environmentManager;
        }
    }
}
