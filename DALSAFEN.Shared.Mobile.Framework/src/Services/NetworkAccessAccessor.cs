/*
 * Exposes Xamarin.Essentials connectivity state through INetworkAccessAccessor; each property
 * reads the live value on access, and event subscriptions pass straight through to
 * Connectivity.ConnectivityChanged.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
	class NetworkAccessAccessor : INetworkAccessAccessor
	{
		public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
		public IEnumerable<ConnectionProfile> ConnectionProfiles => Connectivity.ConnectionProfiles;

		public event System.EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
		{
			add => Connectivity.ConnectivityChanged += value;
			remove => Connectivity.ConnectivityChanged -= value;
		}
	}
}
