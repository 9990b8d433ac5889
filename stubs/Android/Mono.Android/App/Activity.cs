// Stand-in for Android.App.Activity and its manifest attribute (Mono.Android): a screen of the app. The device host
// drives its lifecycle through Instrumentation (create, start, resume, pause, stop, destroy) and passes it back
// presses, permission results and activity results.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Activity : Context
    {
        private readonly IWindowManager _windowManager = new WindowManager();

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public virtual IWindowManager WindowManager => _windowManager;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>The native view with input focus: none on this phone, whose views are Xamarin.Forms elements only.</summary>
        public View CurrentFocus => null;

        /// <summary>Set by the host: the activity is between OnResume and OnPause.</summary>
        public bool IsResumed { get; internal set; }

        /// <summary>Requests this activity started for a result, newest last (the device host shows them).</summary>
        public System.Collections.Generic.List<(Intent Intent, int RequestCode)> RequestsForResult { get; } = new System.Collections.Generic.List<(Intent, int)>();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>With nothing to go back to inside the app, the activity finishes (the host then stops it).</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            lock (RequestsForResult)
                RequestsForResult.Add((intent, requestCode));
        }

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformStart() => OnStart();
        internal void PerformResume() { OnResume(); IsResumed = true; }
        internal void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    /// <summary>Stand-in for Android.App.Instrumentation: how the system (the device host) calls an app's lifecycle.</summary>
    public class Instrumentation
    {
        public void CallApplicationOnCreate(Application app) => app.OnCreate();
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
        public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);
        public void CallActivityOnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) => activity.PerformActivityResult(requestCode, resultCode, data);
    }
}
