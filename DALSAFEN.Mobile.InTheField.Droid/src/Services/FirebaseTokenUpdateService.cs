/*
 * Receives new push tokens from Firebase Messaging. When the running Xamarin.Forms application is
 * the app's App type, it asks that app container's ITokenAccessor to fetch the push message token
 * again.
 */
using Android.App;
using Firebase.Messaging;
using DALSAFEN.Mobile.InTheField.App;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseTokenUpdateService : FirebaseMessagingService
    {
        // This is called when a new token is generated.
        public override async void OnNewToken(string updatedToken)
        {
            base.OnNewToken(updatedToken);

            if (Xamarin.Forms.Application.Current is App.App app)
            {
                await app.Container.GetInstance<ITokenAccessor>()?.GetPushMessageToken();
            }
        }
    }
}
