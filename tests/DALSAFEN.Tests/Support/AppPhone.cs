using System;
using System.IO;
using DALSAFEN.StubDevice;

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// The one phone running the app in a test process: the app keeps process-wide state (its container, the
    /// Xamarin.Forms platform, the Android system), so the tests that drive the app from its start share it.
    /// Its data folder is a temporary folder, removed when the process ends; background jobs run every 2 s.
    /// </summary>
    public static class AppPhone
    {
        private static readonly object StartLock = new object();
        private static Phone _phone;

        /// <summary>The screen the app settled on after its start (the company selection on a new phone).</summary>
        public static string FirstScreen { get; private set; }

        public static Phone Start(int apiInstance)
        {
            lock (StartLock)
            {
                if (_phone != null)
                    return _phone;
                var dataFolder = Path.Combine(Path.GetTempPath(), "dalsafen-phone-" + Guid.NewGuid().ToString("N"));
                _phone = new Phone(new PhoneOptions { DataFolder = dataFolder, ApiInstance = apiInstance, JobPeriod = TimeSpan.FromSeconds(2) });
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    _phone.Dispose();
                    try { Directory.Delete(dataFolder, true); }
                    catch (IOException) { }
                };
                _phone.Start();
                try { FirstScreen = _phone.WaitFor("Select a Company", TimeSpan.FromSeconds(60)); }
                catch (TimeoutException) { FirstScreen = _phone.Show(); }
                return _phone;
            }
        }
    }
}
