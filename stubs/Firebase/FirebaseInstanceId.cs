// Stand-in for Firebase.Iid.FirebaseInstanceId (Xamarin.Firebase.Iid): this installation's push token, made once per
// process (the device host may set it).
using System;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The token this installation receives pushes under.</summary>
        public string Token { get; set; } = "fcm-" + Guid.NewGuid().ToString("N");

        public string GetToken(string authorizedEntity, string scope) => Token;
    }
}
