using System;
using System.IO;
using DALSAFEN.StubDevice;

namespace DALSAFEN.Tests.Start
{
    /// <summary>
    /// One phone running the app for the start tests: the app keeps process-wide state (its container, the
    /// Xamarin.Forms platform, the Android system), so a test run starts it once. Its data folder is a temporary
    /// folder, removed at the end; background jobs run every 2 s.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "dalsafen-phone-" + Guid.NewGuid().ToString("N"));

        public Phone Phone { get; private set; }

        /// <summary>The first screen the app settled on after its start.</summary>
        public string FirstScreen { get; private set; }

        public void StartOnce(int apiInstance)
        {
            if (Phone != null)
                return;
            Phone = new Phone(new PhoneOptions { DataFolder = _dataFolder, ApiInstance = apiInstance, JobPeriod = TimeSpan.FromSeconds(2) });
            Phone.Start();
            FirstScreen = Phone.WaitFor(StartTests.CompanySelectionMarker, TimeSpan.FromSeconds(60));
        }

        public void Dispose()
        {
            Phone?.Dispose();
            try { Directory.Delete(_dataFolder, true); }
            catch (IOException) { }
        }
    }
}
