/*
 * Platform operations: close the app, open the store, run an action on the main thread, open
 * location settings, and open app permissions. It also exposes the OS version and the runtime
 * platform name.
 */
using System.Threading.Tasks;
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IPlatformServices
    {
        void CloseApp();

        Task GoToStoreAsync();

        void BeginInvokeOnMainThread(Action action);

        Task OpenLocationServiceSettingsAsync();

        void OpenAppPermissions();

        Version OS_Version { get; }
        string RuntimePlatform { get; }
    }
}
