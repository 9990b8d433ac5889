/*
 * Handles the app configuration screen, where the user picks a DALSAFEN environment and API
 * instance. On entry it records the manager's environment and instance. On exit it compares them
 * with the view model's choice. A changed choice is applied briefly so that
 * TestSelectedEnvironment can send a health check to it. After the check, a failure rolls back to
 * the recorded values with an alert. A success logs the user out and then applies the new values.
 * The manager's state is saved in either case.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class AppConfigSettingsState 
        : BaseApplicationState, IStateViewModel<AppConfigSettingsViewModel>
    {
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private readonly IPopUpService _popUpService;
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public AppConfigSettingsState(IDalsafenEnvironmentManager dalsafenEnvironmentManager,
            IPopUpService popUpService,
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _popUpService = popUpService;
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        /// <summary>
        /// Snapshot taken in StateEnteredAsync. It is used on exit for the rollback, for the logout
        /// that runs under the old environment, and for the instance-only check at the end.
        /// </summary>
        private DalsafenEnvironment _originalEnvironment;
        private int _originalApiInstance;

        public override Task StateEnteredAsync()
        {
            // Must run on entry, before the user edits anything. The exit logic treats these
            // values as the signed-in configuration.
            _originalEnvironment = _dalsafenEnvironmentManager.CurrentEnvironment;
            _originalApiInstance = _dalsafenEnvironmentManager.ApiInstance;
            return base.StateEnteredAsync();
        }

        public override async Task StateExitedAsync()
        {
            // A hard cast: if the current view model is not an AppConfigSettingsViewModel, this
            // throws InvalidCastException and nothing below runs.
            var viewModel = (AppConfigSettingsViewModel) CurrentViewModel;
            if (viewModel.CurrentEnvironment != _dalsafenEnvironmentManager.CurrentEnvironment
                || viewModel.API_Selected_Instance != _dalsafenEnvironmentManager.ApiInstance)
            {
                // The health check goes to the selected environment; the one signed in to is
                // restored after it, for the rollback or for the logout below.
                _dalsafenEnvironmentManager.ChangeDalsafenEnvironment(viewModel.CurrentEnvironment, viewModel.API_Selected_Instance);
                // The health check reads its URIs from the provider, which follows the environment
                // applied just above.
                var valid = await TestSelectedEnvironment();
                _dalsafenEnvironmentManager.ChangeDalsafenEnvironment(_originalEnvironment, _originalApiInstance);
                if (!valid)
                {
                    _dalsafenEnvironmentManager.ChangeDalsafenEnvironment(_originalEnvironment, _originalApiInstance);
                    await _popUpService.DisplayAlert("Environment Changed", "The selected environment could not be reached, returning to previous selection", "OK");
                }
                else
                {
                    await _popUpService.DisplayAlert("Environment Changed", "The selected environment has changed and you must log in again", "OK");
                    // The choice is copied into locals before the logout transition. It is then
                    // applied only after the logout has run against the original environment.
                    var environment = viewModel.CurrentEnvironment;
                    var apiInstance = viewModel.API_Selected_Instance;
                    await StateContext.TransitionToLogout();
                    _dalsafenEnvironmentManager.ChangeDalsafenEnvironment(environment, apiInstance);
                }
                 
                // Runs for both outcomes. After a failed test it persists the restored original
                // values, and after a success it persists the newly applied ones.
                await _dalsafenEnvironmentManager.SaveAsync();
            }
            else if (_originalApiInstance != _dalsafenEnvironmentManager.ApiInstance)
            {
                await _dalsafenEnvironmentManager.SaveAsync();
            }

            await base.StateExitedAsync();
        }

        /// <summary>
        /// Sends an unauthenticated GET to the auth server's "/hc" path under the current service
        /// URIs (those of the selected environment while it is tested).
        /// </summary>
        private async Task<bool> TestSelectedEnvironment()
        {
            // The client carries no credentials, so the health check works before the user has
            // signed in to the environment under test.
            var client = _restClientFactory.GetUnauthorizedClient("AppConfigSettingsState.TestSelectedEnvironment");

            var healthCheckRequest = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri(_uriProvider.AuthServer + "/hc"),
                AllowedStatusCodes = new[] { HttpStatusCode.UnsupportedMediaType }
            };

            var response = await client.SendRequestAsync(healthCheckRequest);

            // Any answer from the server counts as reachable: a success, 401 Unauthorized, or 415
            // Unsupported Media Type. For example, a 401 from /hc returns true. Every other status
            // returns false.
            if (response.IsSuccessful || response.HttpStatusCode == HttpStatusCode.Unauthorized || response.HttpStatusCode == HttpStatusCode.UnsupportedMediaType)
            {
                return true;
            }

            return false;
        }
    }
}
