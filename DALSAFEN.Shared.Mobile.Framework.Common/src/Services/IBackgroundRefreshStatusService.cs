/*
 * Reports whether background refresh is enabled, where null means unknown, and signals changes.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IBackgroundRefreshStatusService
    {
        event Action<bool?> StatusChanged;

        bool? BackgroundRefreshEnabled { get; }
    }
}
