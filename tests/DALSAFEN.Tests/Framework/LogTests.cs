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
    }
}
