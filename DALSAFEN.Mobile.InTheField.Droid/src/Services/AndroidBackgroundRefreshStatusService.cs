/*
 * Answers the background refresh query with null, meaning unknown, and declares StatusChanged
 * without raising it anywhere.
 */
using System;
using Android.Content;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    public class AndroidBackgroundRefreshStatusService : IBackgroundRefreshStatusService
    {
        // Background refresh status can't be detected on Android.
        public bool? BackgroundRefreshEnabled => null;

        public event Action<bool?> StatusChanged;
    }
}
