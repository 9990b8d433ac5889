/*
 * Declares the safety feature as an app module, giving its display name, scope, default state,
 * image and lifecycle hooks. Init resolves the security context accessor and score card service
 * from the container and subscribes to session changes. When a session becomes active and the
 * user's authorized modules include this module's scope, a score card download starts without
 * being awaited. The other hooks complete at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.App.States;
using DALSAFEN.Mobile.Modules.Safety.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Safety.App
{
    /// <inheritdoc />
    public class SafetyModule : IModule
    {
        public const string DefaultTitle = "Safety";

        /// <inheritdoc />
        public string DisplayName { get { return "Operator Safety"; } }

        /// <inheritdoc />
        public string ScopeName => "safety:module";

        /// <inheritdoc />
        public Type DefaultState => typeof(SafetyScoreState);

        /// <inheritdoc />
        public double Sequence => 1;

        ///<inheritdoc/>
        public string UnauthorizedMessage => "This module is currently unavailable.";

        /// <inheritdoc />
        public string MarketingUrl => "https://info.example/l/safety";

        /// <inheritdoc />
        public ImageSource Image => ImageSource.FromResource("DALSAFEN.Mobile.Modules.Safety.App.driversafety.png", GetType().Assembly);

        /// <inheritdoc />
        public IEnumerable<MenuItem> GetSubMenuItems()
        {
            // Returns an empty sequence rather than null, so callers can enumerate it without
            // checks.
            return Enumerable.Empty<MenuItem>();
        }

        /// <inheritdoc />
        public Task Init(IDependencyContainer container)
        {
            var securityContextAccessor = container.GetInstance<ISecurityContextAccessor>();
            IEnumerable<IModule> modules = container.GetInstance<IEnumerable<IModule>>();
            var scoreCardService = container.GetInstance<IScoreCardService>();

            // Each Init call attaches another handler, so Init should run once per container, or
            // every session change would start more than one download.
            securityContextAccessor.ActiveSessionChanged += (sender, e) =>
            {
                // The event also fires when a session ends; this check skips that case.
                if(securityContextAccessor.IsActiveSession())
                {
                    // Authorization is matched only by comparing ScopeName strings, so a granted
                    // module must carry exactly this module's scope.
                    if(securityContextAccessor.GetAuthorizedModules().Any(module => module.ScopeName == ScopeName))
                    {
                        //If user has safety module scope, start downloading scorecard
                        scoreCardService.DownloadAsync();
                    }
                }
            };

            // All setup above is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnExiting()
        {
            // This module has no exit, entry or permission work, so these hooks return completed
            // tasks.
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnEntering()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task RequestRequiredPermissions()
        {
            return Task.CompletedTask;
        }
    }
}
