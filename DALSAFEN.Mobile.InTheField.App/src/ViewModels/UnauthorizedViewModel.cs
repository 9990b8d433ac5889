using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    /// <summary>
    /// Base of the screens shown before a session exists (company selection, PIN login); they show
    /// the app's version under the form.
    /// </summary>
    internal abstract class UnauthorizedViewModel : BaseViewModel
    {
        public string VersionString { get; }

        protected UnauthorizedViewModel(IAppInfoService appInfoService)
        {
            VersionString = $"v{appInfoService.FriendlyVersionString}";
        }
    }
}
