/*
 * Holds the sign-in settings for each stage. Each nested subclass supplies its own Domain and
 * ClientId. Scope and Audience are shared defaults that any subclass may override.
 */
using DALSAFEN.Mobile.InTheField.Common.Config;

namespace DALSAFEN.Mobile.InTheField.Business.Config
{
    public abstract class AuthConfig : IAuthConfig
    {
        /// <summary>
        /// Dev, QA and Prod are fixed settings for one stage each. They take no input.
        /// </summary>
        internal class Dev : AuthConfig
        {
            public override string Domain => "secure-dev.fleetsuite.example";

            public override string ClientId => "YOUR_DEV_CLIENT_ID";
        }

        internal class QA : AuthConfig
        {
            public override string Domain => "secure-qa.fleetsuite.example";

            public override string ClientId => "YOUR_QA_CLIENT_ID";
        }

        internal class Prod : AuthConfig
        {
            public override string Domain => "secure.fleetsuite.example";

            public override string ClientId => "YOUR_PROD_CLIENT_ID";
        }

        /// <summary>
        /// The sign-in service on this machine: the local server's port carries the API instance digit.
        /// </summary>
        internal class Local : AuthConfig
        {
            private readonly int _apiInstance;

            public Local(int apiInstance)
            {
                _apiInstance = apiInstance;
            }

            public override string Domain => string.Format("http://localhost:508{0}", _apiInstance);

            public override string ClientId => "InTheField";
        }

        public abstract string Domain { get; }
        public abstract string ClientId { get; }
        /// <summary>
        /// All stages request this one scope string, including the refresh grant, unless a subclass
        /// overrides it.
        /// </summary>
        public virtual string Scope => "openid profile email offline_access login:driver";
        public virtual string Audience => "https://api.fleetsuite.example/gateway";
    }
}
