/*
 * Tracks the selected environment and API instance, restores them from stored settings at
 * construction and persists them on SaveAsync. Changes raise EnvironmentChanged. It also tracks
 * whether the app is in the foreground and lets callers await a foreground change, up to a time
 * limit. DefaultEnvironment is static, so it only takes effect if set before an instance is built.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public class DalsafenEnvironmentManager : IDalsafenEnvironmentManager
    {
        /// <summary>
        /// The storage key is the full type name, so the load and the save below use the same key.
        /// </summary>
        private static readonly string _keyName = typeof(DalsafenEnvironmentManager).FullName;
        public static DalsafenEnvironment DefaultEnvironment { get; set; }

        public event Action<DalsafenEnvironment> EnvironmentChanged;
        public event Action<bool> IsInForegroundChanged;

        public DalsafenEnvironment CurrentEnvironment { get; private set; }
        public int ApiInstance { get; private set; }
        public bool AllowAppConfigSettings { get; set; }

        private const int DefaultApiInstance = 2;
        private IApplicationPropertiesManager<DalsafenEnvironmentSettings> _storedSettings;

        public DalsafenEnvironmentManager(IApplicationPropertiesManager<DalsafenEnvironmentSettings> storedSettings)
        {
            // Defaults are set first and replaced only if stored settings exist. A stored null
            // ApiInstance maps back to 2.
            CurrentEnvironment = DefaultEnvironment;
            ApiInstance = DefaultApiInstance;
            _storedSettings = storedSettings;

            var settings = _storedSettings.Load(_keyName);
            if (settings != null)
            {
                AllowAppConfigSettings = settings.AllowAppConfigSettings;
                CurrentEnvironment = settings.Environment;
                ApiInstance = settings.ApiInstance ?? DefaultApiInstance;
            }
        }

        public void ChangeDalsafenEnvironment(DalsafenEnvironment newEnvironment, int apiInstance = DefaultApiInstance)
        {
            // Only a real change updates state and raises the event, and the change stays in
            // memory until SaveAsync runs. For example, switching from instance 2 to 3 in the same
            // environment still raises the event, with the unchanged environment.
            if (newEnvironment != CurrentEnvironment || apiInstance != ApiInstance)
            {
                CurrentEnvironment = newEnvironment;
                ApiInstance = apiInstance;

                EnvironmentChanged?.Invoke(CurrentEnvironment);
            }
        }

        public Task SaveAsync()
        {   
            return _storedSettings.SaveAsync(_keyName, new DalsafenEnvironmentSettings
            {
                AllowAppConfigSettings = AllowAppConfigSettings,
                Environment = CurrentEnvironment,
                ApiInstance = ApiInstance
            });
        }

        private bool _isInForeground;
        public bool AppIsInForeground {
            get {
                return _isInForeground;
            }
            set {
                // Setting the same value again raises no event.
                if (value != _isInForeground)
                {
                    _isInForeground = value;
                    IsInForegroundChanged?.Invoke(_isInForeground);
                }
            }
        }

        public async Task<bool> DelayUntilReturnToForeground(TimeSpan maxDelay)
        {
            if (!AppIsInForeground)
            {
                // The local handler completes the source on the first return to the foreground and
                // then detaches itself. After a timeout it stays subscribed until such a change
                // happens.
                var appReturnedToForeground = new TaskCompletionSource<bool>();
                void onInForegroundChanged(bool isForeground)
                {
                    if (isForeground)
                    {
                        appReturnedToForeground.SetResult(isForeground);
                        IsInForegroundChanged -= onInForegroundChanged;
                    }
                }
                IsInForegroundChanged += onInForegroundChanged;

                // Returns true if the app came back before maxDelay elapsed, and false if the
                // delay finished first.
                var completedTask = await Task.WhenAny(
                    appReturnedToForeground.Task,
                    Task.Delay(maxDelay));

                return completedTask == appReturnedToForeground.Task;
            }

            // Being in the foreground already counts as success without waiting.
            return true;
        }

        public async Task<bool> DelayUntilLeavesForeground(TimeSpan maxDelay)
        {
            if (AppIsInForeground)
            {
                // This mirrors the method above but waits for the app to leave the foreground. The
                // same subscription and timeout rules apply.
                var appLeftForeground = new TaskCompletionSource<bool>();

                void onInForegroundChanged(bool isForeground)
                {
                    if (!isForeground)
                    {
                        appLeftForeground.SetResult(isForeground);
                        IsInForegroundChanged -= onInForegroundChanged;
                    }
                }
                IsInForegroundChanged += onInForegroundChanged;
                var completedTask = await Task.WhenAny(appLeftForeground.Task, Task.Delay(maxDelay));

                return completedTask == appLeftForeground.Task;
            }

            return true;

        }
    }
}
