/*
 * Shown when the version is not supported. On entry it reads the installed application version and
 * sets the view model's IsBetaVersion flag from it.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App.Services;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class UpdateRequiredState : BaseApplicationState, IStateViewModel<UpdateRequiredViewModel>
    {
        private readonly IAppInfoService _appInfoService;
        private readonly ICheckVersionService _checkVersionService;

        public UpdateRequiredState(
            IAppInfoService appInfoService,
            ICheckVersionService checkVersionService)
        {
            _appInfoService = appInfoService;
            _checkVersionService = checkVersionService;
        }

        public override async Task StateEnteredAsync()
        {
            var installationInfo = await _appInfoService.GetInstallationInfo();
            var version = installationInfo.ApplicationVersion;

            if (CurrentViewModel is UpdateRequiredViewModel viewModel)
            {
                // The result depends only on the installed version and the two fixed version
                // strings passed here. If the view model is not an UpdateRequiredViewModel, no
                // flag is set.
                var isBetaVersion = _checkVersionService.CheckIsBetaVersion(version, "4.0.0" ,"4.1.0");
                    viewModel.IsBetaVersion = isBetaVersion;
            }
        }
    }
}
