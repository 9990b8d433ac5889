/*
 * Fetches the Firebase Cloud Messaging push token on a thread-pool task, stores it through the
 * base class's UpdateToken and returns it.
 */
using System;
using System.Threading.Tasks;
using Firebase.Iid;
using DALSAFEN.Shared.Mobile.Framework.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    public class AndroidFirebaseTokenAccessor : BaseTokenAccessor
    {
        public AndroidFirebaseTokenAccessor(INetworkAccessAccessor networkAccessAccessor)
            : base(networkAccessAccessor) { }

        public override Task<string> GetPushMessageToken()
        {
            return Task.Run(() =>
            {
                try
                {
                    var senderId = "YOUR_FIREBASE_SENDER_ID";
                    var scope = "FCM";
                    var token = FirebaseInstanceId.Instance.GetToken(senderId, scope);
                    UpdateToken(token);
                    return token;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and yields an empty string instead of a faulted task,
                    // so callers must treat an empty value as no token.
                    Log.Error(ex, "Error getting Firebase token");
                    return String.Empty;
                }
            });
        }
    }
}
