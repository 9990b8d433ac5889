using System;
using System.IO;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    [Collection(DeviceGlobals.Name)]
    public class LogTests
    {
        [Fact]
        public void ALogLineReachesTheLogFile()
        {
            HeadlessForms.Init();
            var fileSink = new FileSink();
            var marker = "marker " + Guid.NewGuid();
            try
            {
                // As the app starts its log.
                Log.DefaultLogLevel = LogEventLevel.Information;
                Log.Initialize(fileSink);
                Log.Info(marker);
                Log.Debug("below the level " + marker);
            }
            finally
            {
                Log.Initialize();
            }

            var lines = Directory.GetFiles(fileSink.LogFolder, "*_log.txt").SelectMany(File.ReadAllLines).Where(l => l.Contains(marker)).ToList();
            Assert.Single(lines);
            Assert.StartsWith(HeadlessForms.DeviceFolder, fileSink.LogFolder);
        }

        [Fact]
        public void LogFilesOlderThanAWeekAreDeletedWhenTheLogOpens()
        {
            HeadlessForms.Init();
            var folder = new FileSink().LogFolder;
            var old = Path.Combine(folder, DateTime.Now.AddDays(-8).ToString("yyyy-MM-dd_HHmmss") + "_log.txt");
            var recent = Path.Combine(folder, DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd_HHmmss") + "_log.txt");
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");

            new FileSink();

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            File.Delete(recent);
        }
    }
}
