// Stand-in for Firebase.Messaging.FirebaseMessagingService and RemoteMessage (Xamarin.Firebase.Messaging): a push
// message the device host delivers goes to each of the app's services declared for
// "com.google.firebase.MESSAGING_EVENT", as Firebase does when a data message arrives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public abstract class FirebaseMessagingService : Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }

        public override IBinder OnBind(Intent intent) => null;

        /// <summary>Delivers a data message (the device host's push); returns how many services received it.</summary>
        public static int Deliver(IDictionary<string, string> data)
        {
            var count = 0;
            foreach (var type in MessagingServiceTypes())
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(type);
                service.OnCreate();
                service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string>(data)));
                service.OnDestroy();
                count++;
            }
            return count;
        }

        private static IEnumerable<Type> MessagingServiceTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Xamarin.Firebase.Messaging")))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

                foreach (var type in types.Where(t => !t.IsAbstract && typeof(FirebaseMessagingService).IsAssignableFrom(t)))
                {
                    if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)))
                        yield return type;
                }
            }
        }
    }
}
