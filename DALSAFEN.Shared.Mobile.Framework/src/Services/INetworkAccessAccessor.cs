/*
 * Puts Xamarin.Essentials connectivity behind an interface: access level, connection profiles, and
 * a change event using that library's own event args.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface INetworkAccessAccessor
    {
        NetworkAccess NetworkAccess { get; }
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
