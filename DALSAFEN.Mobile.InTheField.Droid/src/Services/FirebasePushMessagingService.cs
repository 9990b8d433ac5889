using System.Collections.Generic;
using Android.App;
using Firebase.Messaging;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    // This service receives messages from Firebase while the app is in the foreground.
    // (although, interestingly, Android may auto-display non-data messages on our behalf if the app is in the background)
    // https://firebase.google.com/docs/cloud-messaging/android/receive#foreground
    [Service(Exported = true)]
    // New tokens also arrive through the messaging event, which only this service takes, so it
    // handles them with FirebaseTokenUpdateService's OnNewToken.
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebasePushMessagingService : FirebaseTokenUpdateService
    {
        // Static because Android creates the service itself, so the dispatcher has to be set from
        // outside before messages arrive.
        public static IMessageDispatcher MessageDispatcher { get; set; }

        public override void OnMessageReceived(RemoteMessage message)
        {
            string action = null;
            var payload = new Dictionary<string, object>();
            foreach (var key in message.Data.Keys)
            {
                // The key is matched case-insensitively and is never copied into the payload; if
                // several keys match, the last one read wins.
                if (key?.ToLowerInvariant() == "action")
                {
                    action = message.Data[key];
                    continue;
                }

                payload[key] = message.Data[key];
            }

            base.OnMessageReceived(message);
            // The action may be null when no key matches; the dispatcher is skipped entirely while
            // none has been assigned.
            MessageDispatcher?.Dispatch(action, payload);
        }
    }
}
