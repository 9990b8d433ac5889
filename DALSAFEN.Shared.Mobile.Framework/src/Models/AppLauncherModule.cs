/*
 * An application state that, when entered, opens another app through its URL scheme and falls back
 * to that app's store link after a confirmation pop-up. Entering subscribes to foreground changes
 * and then launches. If the app then goes to the background, the handler awaits
 * DelayUntilReturnToForeground with ten seconds and moves the state machine back to the root menu.
 * Exiting removes the subscription. Subclasses supply the names, image, scheme and store URIs, and
 * the lifecycle and permission hooks default to completed no-op tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Log = DALSAFEN.Shared.Mobile.Framework.Services.Log;

namespace DALSAFEN.Shared.Mobile.Framework.Models
{
    public abstract class AppLauncherModule : BaseApplicationState, IStateViewModel<EmptyViewModel>, IModule
    {
        private IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private IPopUpService _popUpService;

        /// <summary>
        /// Defaults to the concrete subclass's own runtime type, so the module's default state is
        /// the module itself.
        /// </summary>
        public virtual Type DefaultState => GetType();
        public abstract string DisplayName { get; }
        public abstract string AppName { get; }
        public abstract ImageSource Image { get; }
        public abstract string AppStoreAndroid { get; }
        public abstract string AppStoreiOS { get; }
        public abstract string AppSchemeAndroid { get; }
        public abstract string AppSchemeiOS { get; }
        public abstract string ScopeName { get; }
        public virtual double Sequence => 20;
        public virtual string UnauthorizedMessage => null;
        public virtual string MarketingUrl => null;

        public virtual IEnumerable<MenuItem> GetSubMenuItems()
        {
            return Enumerable.Empty<MenuItem>();
        }

        public virtual Task Init(IDependencyContainer container)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnEntering()
        {
            return Task.CompletedTask;
        }
 
        public virtual Task OnExiting()
        {
            return Task.CompletedTask;
        }

        public virtual Task RequestRequiredPermissions()
        {
            return Task.CompletedTask;
        }

        public AppLauncherModule(IDalsafenEnvironmentManager dalsafenEnvironmentManager, IPopUpService popUpService)
        {
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _popUpService = popUpService;
        }

        /// <summary>
        /// The boolean result is what LaunchAppAsync takes as consent to open the store link; the
        /// title and message both embed the app name.
        /// </summary>
        public virtual async Task<bool> ShowInstallPopup(string appName)
        {
            return await _popUpService.DisplayAlert(String.Format(Strings.Popup_Title_Not_Installed, appName),
                                                      String.Format(Strings.Popup_Install_App_Message, appName),
                                                      Strings.Popup_Install_App,
                                                      Strings.SendLogs_Cancel);
        }

        public async override Task StateEnteredAsync()
        {
            // The handler is subscribed before launching, so leaving for the launched app is
            // noticed. StateExitedAsync must remove it, or the handler keeps reacting after this
            // state has ended.
            _dalsafenEnvironmentManager.IsInForegroundChanged += _dalsafenEnvironmentManager_IsInForegroundChanged;
            await LaunchAppAsync();
        }

        public override Task StateExitedAsync()
        {
            _dalsafenEnvironmentManager.IsInForegroundChanged -= _dalsafenEnvironmentManager_IsInForegroundChanged;
            return base.StateExitedAsync();
        }

        /// <summary>
        /// An async void event handler: exceptions from the delay or the transition are not
        /// returned to any caller.
        /// </summary>
        private async void _dalsafenEnvironmentManager_IsInForegroundChanged(bool inForegroundNow)
        {
            if (!inForegroundNow)
            {
                await _dalsafenEnvironmentManager.DelayUntilReturnToForeground(TimeSpan.FromSeconds(10));
                await StateContext.TransitionToRootMenuAsync();
            }
        }

        /// <summary>
        /// On iOS it checks CanOpenAsync first and offers the App Store only when the scheme cannot
        /// be opened. On Android it opens the scheme directly, and only an exception leads to the
        /// store prompt. On other platforms it does nothing.
        /// </summary>
        public virtual async Task LaunchAppAsync()
        {
            try
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // new Uri throws on a null or malformed scheme string, which also leads into
                    // the catch block and the install prompt.
                    var uri = new Uri(AppSchemeiOS);
                    if (await Launcher.CanOpenAsync(uri))
                    {
                        await Launcher.OpenAsync(uri);
                    }
                    else if (await ShowInstallPopup(AppName))
                    {
                        await Launcher.OpenAsync(new Uri(AppStoreiOS));
                    }
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    var uri = new Uri(AppSchemeAndroid);
                    await Launcher.OpenAsync(uri);
                }
            }
            catch (Exception e)
            {
                // Any exception from either platform branch ends up here. On iOS this can be a
                // second prompt when opening the store link from the first prompt threw.
                Log.Info(string.Format("Could not launch app: {0} Exception: {1}", DisplayName, e));
                try
                {
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        if (await ShowInstallPopup(AppName))
                        {
                            await Launcher.OpenAsync(new Uri(AppStoreiOS));
                        }
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        if (await ShowInstallPopup(AppName))
                        {
                            await Launcher.OpenAsync(new Uri(AppStoreAndroid));
                        }
                    }
                }
                catch (Exception e2)
                {
                    // A failure of the fallback is only logged and not rethrown.
                    Log.Info(string.Format("Fallback to App Store also failed for {0} Exception: {1}",
                                           DisplayName,
                                           e2));
                }
            }
        }
    }
}
