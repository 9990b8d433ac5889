/*
 * Tracks the push-messaging token and tells subscribers when it changes. The token and the change
 * event are static, so all instances and subclasses share one last-known value and one subscriber
 * list. Init asks the subclass for a token. If none comes back and the device has no internet, it
 * listens for connectivity changes and retries once internet is available. UpdateToken stores a
 * different value, drops that listener and raises the event.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.MessageHandler
{
    public abstract class BaseTokenAccessor : ITokenAccessor
    {
        private readonly INetworkAccessAccessor _networkAccessAccessor;

        private static string _lastKnownToken;
        public virtual string LastKnownToken
        {
            get => _lastKnownToken;
            protected set => _lastKnownToken = value;
        }

        public event Action<string> TokenUpdated
        {
            add => NewToken += value;
            remove => NewToken -= value;
        }
        private static event Action<string> NewToken;

        public BaseTokenAccessor(INetworkAccessAccessor networkAccessAccessor)
        {
            _networkAccessAccessor = networkAccessAccessor;
        }

        public virtual async Task Init()
        {
            if (string.IsNullOrEmpty(await GetPushMessageToken())
                && _networkAccessAccessor.NetworkAccess != NetworkAccess.Internet)
            {
                _networkAccessAccessor.ConnectivityChanged += NetworkConnectivityChanged;
            }
        }

        public abstract Task<string> GetPushMessageToken();

        public void UpdateToken(string token)
        {
            // Passing the same token again is ignored, so subscribers are told only about real
            // changes and the listener stays attached.
            if (LastKnownToken != token)
            {
                LastKnownToken = token;
                _networkAccessAccessor.ConnectivityChanged -= NetworkConnectivityChanged;
                NewToken?.Invoke(token);
            }
        }

        private async void NetworkConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (_networkAccessAccessor.NetworkAccess == NetworkAccess.Internet)
            {
                // The returned token is discarded here. The handler stays subscribed until
                // UpdateToken removes it, so every later change that leaves internet access
                // available calls GetPushMessageToken again.
                await GetPushMessageToken();
            }
        }
    }
}
