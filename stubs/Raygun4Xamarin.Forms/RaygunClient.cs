// Stand-in for Raygun4Xamarin.Forms.RaygunClient: keeps crash reports (with the breadcrumbs recorded before them)
// as JSON lines in raygun-reports.jsonl under the device data folder instead of sending them.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Raygun4Xamarin.Forms
{
    public class RaygunClient
    {
        private const int MaxBreadcrumbs = 32;
        private readonly RaygunSettings _settings;
        private readonly List<RaygunBreadcrumb> _breadcrumbs = new List<RaygunBreadcrumb>();
        private readonly object _lock = new object();

        private RaygunClient(RaygunSettings settings)
        {
            _settings = settings;
        }

        public static RaygunClient Current { get; private set; }

        public static string ReportsFilePath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "raygun-reports.jsonl");

        public static RaygunClient Init(RaygunSettings settings)
        {
            Current = new RaygunClient(settings);
            return Current;
        }

        public RaygunUserInfo User { get; set; } = new RaygunUserInfo();

        public event EventHandler<RaygunBeforeSendingCrashReportEventArgs> BeforeSendingCrashReportEvent;

        public void EnableCrashReporting()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                if (e.ExceptionObject is Exception exception)
                    Send(exception, null);
            };
        }

        public void RecordBreadcrumb(RaygunBreadcrumb breadcrumb)
        {
            lock (_lock)
            {
                _breadcrumbs.Add(breadcrumb);
                if (_breadcrumbs.Count > MaxBreadcrumbs)
                    _breadcrumbs.RemoveAt(0);
            }
        }

        public void Send(Exception exception, List<string> tags)
        {
            var report = new RaygunReport();
            report.Details.Version = _settings?.ApplicationVersion;
            report.Details.Error = exception?.ToString();
            report.Details.Tags = tags;
            report.Details.User = User?.Identifier;
            lock (_lock)
                report.Details.Breadcrumbs = new List<RaygunBreadcrumb>(_breadcrumbs);

            var args = new RaygunBeforeSendingCrashReportEventArgs(report);
            BeforeSendingCrashReportEvent?.Invoke(this, args);
            if (args.Cancel)
                return;

            lock (_lock)
                File.AppendAllText(ReportsFilePath, JsonConvert.SerializeObject(report) + Environment.NewLine);
        }
    }
}
