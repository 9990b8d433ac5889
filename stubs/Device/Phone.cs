// The device host: a phone that plays Android for the app. It starts the app as Android would (the application, then
// the launcher activity's create, start and resume), runs its one main thread (the headless Xamarin.Forms platform's
// dispatcher), shows the screen as text (Screen) and takes the user's actions, and holds what the phone's hardware
// and system would give the app: its data folder, a position, a camera photo, push messages, the network.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;
using Forms = Xamarin.Forms.Forms;

namespace DALSAFEN.StubDevice
{
    public class PhoneOptions
    {
        /// <summary>The app's data folder (preferences, databases, properties); default: Xamarin.Essentials' default.</summary>
        public string DataFolder { get; set; }

        /// <summary>The stub server's instance digit (http://localhost:508N).</summary>
        public int ApiInstance { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("DALSAFEN_API_INSTANCE"), out var i) ? i : 2;

        /// <summary>Runs periodic background jobs at this period instead of Android's minimum.</summary>
        public TimeSpan? JobPeriod { get; set; }

        /// <summary>The activity to launch; default: the app's [Activity(MainLauncher = true)].</summary>
        public Type LauncherActivity { get; set; }

        /// <summary>Starts the phone as after a reboot: the app gets the boot broadcast and no activity is started.</summary>
        public bool Boot { get; set; }

        /// <summary>Longest wait for the screen to settle after an action.</summary>
        public TimeSpan SettleTimeout { get; set; } = TimeSpan.FromSeconds(15);
    }

    public class Phone : IDisposable
    {
        public const string EnvironmentSettingsKey = "DALSAFEN.Shared.Mobile.Framework.Common.Services.DalsafenEnvironmentManager";

        private static readonly TimeSpan MainThreadTimeout = TimeSpan.FromSeconds(60);
        private readonly PhoneOptions _options;
        private readonly Instrumentation _instrumentation = new Instrumentation();
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private ScreenSnapshot _shown;
        private bool _stopped;

        public Phone(PhoneOptions options = null)
        {
            _options = options ?? new PhoneOptions();
        }

        /// <summary>The app's running activity (null when it is closed).</summary>
        public Activity Activity { get; private set; }

        /// <summary>The phone's log: what the app writes to the console (standard output and error) goes there.</summary>
        public string LogFile { get; private set; }

        /// <summary>The console as it was before the phone took it over for its log (the device host's own output).</summary>
        public System.IO.TextWriter HostConsole { get; private set; }

        /// <summary>Exceptions that escaped work on the main thread, newest last.</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>Prepares the phone and launches the app.</summary>
        public void Start()
        {
            if (_options.DataFolder != null)
            {
                Xamarin.Essentials.FileSystem.AppDataDirectory = _options.DataFolder;
                // The app keeps its databases, logs and photos in the user's documents folder (on Android the app's
                // own files folder): here the Documents folder in the phone's data folder.
                Environment.SetEnvironmentVariable("HOME", _options.DataFolder);
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_options.DataFolder, "Documents"));
                TrustServerCertificate();
            }
            LogFile = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "console.log");
            var log = System.IO.TextWriter.Synchronized(new System.IO.StreamWriter(
                new System.IO.FileStream(LogFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite)) { AutoFlush = true });
            HostConsole = Console.Out;
            Console.SetOut(log);
            Console.SetError(log);
            if (_options.JobPeriod != null)
                JobScheduler.HostPeriodMillis = (long)_options.JobPeriod.Value.TotalMilliseconds;

            SeedEnvironment();

            Forms.Init();
            Forms.MainThread.UnhandledException += (sender, e) =>
            {
                lock (Crashes)
                    Crashes.Add(e);
                Console.Error.WriteLine("[main thread] " + e);
                HostConsole.WriteLine("! the app crashed on the main thread: " + e.Message);
            };
            Dialog.Subscribe(this, dialog => { lock (_dialogs) _dialogs.Add(dialog); });
            Android.OS.Process.KillHandler = pid => Close();

            OnMain(() =>
            {
                _instrumentation.CallApplicationOnCreate(new Application());
                if (_options.Boot)
                    BootCompleted();
                else
                    Launch();
            });
        }

        /// <summary>The system has booted: it sends the boot broadcast to the app's receivers in the app's new process.</summary>
        private static void BootCompleted()
        {
            Assembly.Load("DALSAFEN.Mobile.InTheField.Droid");
            Application.Context.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
        }

        /// <summary>
        /// A phone set up for its backend trusts the server's certificate (its mail receiver's, self-signed): it is added
        /// to the user's root store (on Linux under $HOME/.dotnet/corefx: the phone's data folder).
        /// Nothing is added when the server is not up.
        /// </summary>
        private void TrustServerCertificate()
        {
            try
            {
                using (var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    var der = http.GetByteArrayAsync($"http://localhost:508{_options.ApiInstance}/certificate").GetAwaiter().GetResult();
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(X509CertificateLoader.LoadCertificate(der));
                }
            }
            catch (System.Net.Http.HttpRequestException) { }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// A preconfigured phone: the app's stored environment setting says Local (this machine's stub server), unless
        /// the user has chosen another environment on this phone.
        /// </summary>
        private void SeedEnvironment()
        {
            var store = new PropertiesDeserializer();
            var properties = store.DeserializePropertiesAsync().GetAwaiter().GetResult() ?? new Dictionary<string, object>();
            DalsafenEnvironmentSettings settings = null;
            if (properties.TryGetValue(EnvironmentSettingsKey, out var json) &&
                (settings = JsonConvert.DeserializeObject<DalsafenEnvironmentSettings>(json.ToString()))?.Environment != DalsafenEnvironment.Local)
                return;

            // Only the environment and its instance are set; the rest of the stored settings stays as the app left it.
            settings ??= new DalsafenEnvironmentSettings();
            settings.Environment = DalsafenEnvironment.Local;
            settings.ApiInstance = _options.ApiInstance;
            properties[EnvironmentSettingsKey] = JsonConvert.SerializeObject(settings);
            store.SerializePropertiesAsync(properties).GetAwaiter().GetResult();
        }

        private void Launch()
        {
            Activity = (Activity)Activator.CreateInstance(_options.LauncherActivity ?? FindLauncherActivity());
            _instrumentation.CallActivityOnCreate(Activity, null);
            _instrumentation.CallActivityOnStart(Activity);
            _instrumentation.CallActivityOnResume(Activity);
            _stopped = false;
        }

        private static Type FindLauncherActivity()
        {
            try { Assembly.Load("DALSAFEN.Mobile.InTheField.Droid"); }
            catch (Exception) { }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher != null)
                    return launcher;
            }
            throw new InvalidOperationException("No launcher activity ([Activity(MainLauncher = true)]) found");
        }

        /// <summary>The user leaves the app (home button / screen off): pause and stop.</summary>
        public void Sleep()
        {
            OnMain(() =>
            {
                if (Activity == null || _stopped)
                    return;
                _instrumentation.CallActivityOnPause(Activity);
                _instrumentation.CallActivityOnStop(Activity);
                _stopped = true;
            });
        }

        /// <summary>The user comes back to the app: start and resume (a new activity if the app was closed).</summary>
        public void Resume()
        {
            OnMain(() =>
            {
                if (Activity == null)
                {
                    Launch();
                    return;
                }
                if (!_stopped)
                    return;
                _instrumentation.CallActivityOnStart(Activity);
                _instrumentation.CallActivityOnResume(Activity);
                _stopped = false;
            });
        }

        /// <summary>The back button: a dialog is cancelled; otherwise the app handles it or its activity finishes.</summary>
        public void Back()
        {
            var dialog = TopDialog();
            if (dialog != null)
            {
                var cancel = Snapshot().Items.LastOrDefault();
                if (cancel?.Tap != null)
                    OnMain(cancel.Tap);
                return;
            }
            OnMain(() =>
            {
                if (Activity == null)
                    return;
                Activity.OnBackPressed();
                if (Activity.IsFinishing)
                {
                    _instrumentation.CallActivityOnPause(Activity);
                    _instrumentation.CallActivityOnStop(Activity);
                    _instrumentation.CallActivityOnDestroy(Activity);
                    Activity = null;
                }
            });
        }

        public void Tap(string target)
        {
            var item = Find(target);
            if (item.Tap == null)
                throw new ArgumentException($"[{item.Number}] {item.Text} cannot be tapped");
            OnMain(item.Tap);
        }

        public void Type(string target, string text)
        {
            var item = Find(target);
            if (item.Type == null)
                throw new ArgumentException($"[{item.Number}] {item.Text} takes no text");
            OnMain(() => item.Type(text));
        }

        public void Pick(string target, string choice)
        {
            var item = Find(target);
            if (item.Pick == null)
                throw new ArgumentException($"[{item.Number}] {item.Text} is not a picker");
            OnMain(() => item.Pick(choice));
        }

        /// <summary>A number refers to the screen shown last; a text to the first item on the current screen containing it.</summary>
        private ScreenItem Find(string target)
        {
            if (int.TryParse(target, out var number))
            {
                var shown = _shown ?? Snapshot();
                if (number < 1 || number > shown.Items.Count)
                    throw new ArgumentException($"No item [{number}] on the screen");
                return shown.Items[number - 1];
            }
            var snapshot = Snapshot();
            return snapshot.Items.FirstOrDefault(i => string.Equals(i.Text.Trim('(', ')'), target, StringComparison.OrdinalIgnoreCase))
                ?? snapshot.Items.FirstOrDefault(i => i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException($"Nothing on the screen says '{target}'");
        }

        /// <summary>The phone's log so far.</summary>
        public string ReadLog()
        {
            using (var stream = new System.IO.FileStream(LogFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            using (var reader = new System.IO.StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>Delivers a push message (its data) as Firebase would; returns how many services received it.</summary>
        public int Push(IDictionary<string, string> data) => Firebase.Messaging.FirebaseMessagingService.Deliver(data);

        /// <summary>The phone's position (null: no fix).</summary>
        public void SetPosition(double latitude, double longitude)
            => Xamarin.Essentials.Geolocation.HostLocation = new Xamarin.Essentials.Location(latitude, longitude) { Accuracy = 5 };

        /// <summary>The photo the camera takes.</summary>
        public void SetPhoto(string file) => Plugin.Media.MediaImplementation.PhotoFile = file;

        /// <summary>The vehicle gateway in Bluetooth range (null: none).</summary>
        public Plugin.BLE.SimulatedVehicle Vehicle { get; private set; }

        /// <summary>Brings a vehicle's gateway into range (replacing the one there), or takes it away (null name).</summary>
        public Plugin.BLE.SimulatedVehicle SetVehicle(string name)
        {
            var adapter = (Plugin.BLE.Adapter)Plugin.BLE.CrossBluetoothLE.Current.Adapter;
            if (Vehicle != null)
                adapter.Withdraw(Vehicle);
            Vehicle = name == null ? null : new Plugin.BLE.SimulatedVehicle(name);
            if (Vehicle != null)
                adapter.Offer(Vehicle);
            return Vehicle;
        }

        public void SetNetwork(bool on)
            => Xamarin.Essentials.Connectivity.NetworkAccess = on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None;

        /// <summary>What is on the screen now (not waiting for it to settle).</summary>
        public ScreenSnapshot Snapshot()
            => OnMain(() => Activity == null
                ? new ScreenSnapshot { Text = string.Concat(StatusBar().Select(n => $"(notification) {n}\n")) + "(the app is closed: resume opens it)\n" }
                : Screen.Render(TopDialog(), CloseDialog, StatusBar()));

        /// <summary>The screen once it has settled (unchanged for a moment and not busy), as shown to the user.</summary>
        public string Show()
        {
            var watch = Stopwatch.StartNew();
            ScreenSnapshot last = null;
            var stableSince = TimeSpan.Zero;
            while (true)
            {
                var snapshot = Snapshot();
                if (last == null || snapshot.Text != last.Text)
                {
                    stableSince = watch.Elapsed;
                }
                else if (!snapshot.Busy && watch.Elapsed - stableSince >= TimeSpan.FromMilliseconds(700))
                {
                    break;
                }
                last = snapshot;
                if (watch.Elapsed > _options.SettleTimeout)
                    break;
                Thread.Sleep(100);
            }
            _shown = last;
            return last.Text;
        }

        /// <summary>Waits until the screen shows the text; returns the screen.</summary>
        public string WaitFor(string text, TimeSpan timeout)
            => WaitUntil(screen => screen.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0, timeout, $"show '{text}'");

        /// <summary>Waits until the screen text meets the condition; returns the screen.</summary>
        public string WaitUntil(Func<string, bool> condition, TimeSpan timeout, string what = "change")
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var snapshot = Snapshot();
                if (condition(snapshot.Text))
                {
                    _shown = snapshot;
                    return snapshot.Text;
                }
                if (watch.Elapsed > timeout)
                    throw new TimeoutException($"The screen did not {what} within {timeout.TotalSeconds} s:\n{snapshot.Text}");
                Thread.Sleep(100);
            }
        }

        private Dialog TopDialog()
        {
            lock (_dialogs)
                return _dialogs.LastOrDefault();
        }

        private void CloseDialog(Dialog dialog)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
        }

        private static IEnumerable<string> StatusBar()
            => NotificationManager.GetActiveNotifications().Select(n => n.Value.ToString());

        /// <summary>Runs the work on the main thread and waits for it.</summary>
        public void OnMain(Action action) => OnMain<object>(() => { action(); return null; });

        public T OnMain<T>(Func<T> func)
        {
            if (Forms.MainThread.IsMainThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Forms.MainThread.Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(MainThreadTimeout))
                throw new TimeoutException("The main thread did not answer");
            return done.Task.GetAwaiter().GetResult();
        }

        public void Dispose() => Close();

        /// <summary>Closes the app as the system does when its process ends (the phone shuts down, or the app kills it).</summary>
        public void Close()
        {
            try
            {
                Sleep();
                OnMain(() =>
                {
                    if (Activity != null)
                        _instrumentation.CallActivityOnDestroy(Activity);
                    Activity = null;
                });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }
}
