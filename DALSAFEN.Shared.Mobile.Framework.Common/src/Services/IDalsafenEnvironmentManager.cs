/*
 * Manages the current environment and the API instance. It raises events when the environment or
 * the foreground state changes. ChangeDalsafenEnvironment uses API instance 2 when none is given.
 * The two delay methods wait for the app to return to or leave the foreground, for no longer than
 * maxDelay, and return a boolean.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IDalsafenEnvironmentManager
    {
        event Action<DalsafenEnvironment> EnvironmentChanged;
        event Action<bool> IsInForegroundChanged;

        DalsafenEnvironment CurrentEnvironment { get; }

        int ApiInstance { get; }

        bool AppIsInForeground { get; set; }

        bool AllowAppConfigSettings { get; set; }

        void ChangeDalsafenEnvironment(DalsafenEnvironment newEnvironment, int apiInstance = 2);

        Task SaveAsync();

        Task<bool> DelayUntilReturnToForeground(TimeSpan maxDelay);
        Task<bool> DelayUntilLeavesForeground(TimeSpan maxDelay);
    }
}
