// Stand-in for Android.Content.Context (Mono.Android): the app's handle on the phone's system. On this machine the
// system is in-process: services are created and called here, broadcasts go to the receivers registered here (and to
// the app's manifest-declared receivers), and system services are the stand-ins in this assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.App.Job;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string JobSchedulerService = "jobscheduler";
        public const string InputMethodService = "input_method";

        private static readonly object Lock = new object();
        private static readonly object PhoneValueLock = new object();
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private static readonly ContentResolver SharedContentResolver = new ContentResolver();
        private static readonly Resources SharedResources = new Resources();
        private static int _startId;

        /// <summary>The app's package name (the manifest's package).</summary>
        public static string HostPackageName { get; set; } = "com.dalsafen.inthefield";

        /// <summary>Permissions the user has refused on this phone; every other permission is granted.</summary>
        public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();

        /// <summary>Intents of activities started outside the app (settings screens, browser...), newest last.</summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        public virtual string PackageName => HostPackageName;

        /// <summary>
        /// A value the phone keeps in its data folder ($HOME), made by <paramref name="make"/> the first time it is asked
        /// for and the same on every later start of that phone.
        /// </summary>
        internal static string PhoneValue(string name, Func<string> make)
        {
            var file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), name);
            lock (PhoneValueLock)
            {
                if (!System.IO.File.Exists(file))
                    System.IO.File.WriteAllText(file, make());
                return System.IO.File.ReadAllText(file);
            }
        }

        public virtual ContentResolver ContentResolver => SharedContentResolver;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Resources Resources => SharedResources;

        public virtual Context ApplicationContext => Application.Context;

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return NotificationManager.Instance;
                case PowerService: return PowerManager.Instance;
                case JobSchedulerService: return JobScheduler.Instance;
                case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
                default: return null;
            }
        }

        public virtual Permission CheckSelfPermission(string permission)
        {
            lock (DeniedPermissions)
                return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
        }

        /// <summary>Creates the service if it is not running, then hands it the start command.</summary>
        public virtual ComponentName StartService(Intent service)
        {
            var type = service.ComponentType;
            Service instance;
            bool created = false;
            int startId;
            lock (Lock)
            {
                if (!RunningServices.TryGetValue(type, out instance))
                {
                    instance = (Service)Activator.CreateInstance(type);
                    RunningServices[type] = instance;
                    created = true;
                }
                startId = ++_startId;
            }
            if (created)
                instance.OnCreate();
            instance.OnStartCommand(service, 0, startId);
            return new ComponentName(this, Java.Lang.Class.FromType(type));
        }

        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

        /// <summary>Destroys the service if it is running; true when it was.</summary>
        public virtual bool StopService(Intent name)
        {
            Service instance;
            lock (Lock)
            {
                if (!RunningServices.TryGetValue(name.ComponentType, out instance))
                    return false;
                RunningServices.Remove(name.ComponentType);
            }
            instance.OnDestroy();
            return true;
        }

        /// <summary>The services running now (for the device host).</summary>
        public static IReadOnlyList<Service> GetRunningServices()
        {
            lock (Lock)
                return RunningServices.Values.ToList();
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Lock)
                Receivers.Add((receiver, filter));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Lock)
                Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Delivers the intent to every registered receiver whose filter has its action, and to a new instance of each
        /// manifest-declared receiver ([BroadcastReceiver] with a matching [IntentFilter]) of the loaded assemblies.
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Lock)
                targets = Receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();

            foreach (var type in ManifestTypes<BroadcastReceiverAttribute>(typeof(BroadcastReceiver), intent.Action))
                targets.Add((BroadcastReceiver)Activator.CreateInstance(type));

            foreach (var receiver in targets)
                receiver.OnReceive(this, intent);
        }

        /// <summary>Types of the loaded assemblies deriving from baseType, marked with TAttribute and an [IntentFilter] for the action.</summary>
        internal static IEnumerable<Type> ManifestTypes<TAttribute>(Type baseType, string action) where TAttribute : Attribute
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

                foreach (var type in types)
                {
                    if (!type.IsAbstract && baseType.IsAssignableFrom(type) && type.GetCustomAttribute<TAttribute>() != null &&
                        type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
                        yield return type;
                }
            }
        }

        /// <summary>Another app's screen (settings, browser...) is opened: the device host is told through StartedActivities.</summary>
        public virtual void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
        }
    }
}
