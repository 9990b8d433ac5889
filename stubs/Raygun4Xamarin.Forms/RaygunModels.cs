// Stand-in for the Raygun4Xamarin.Forms settings, user, breadcrumb and report types.
using System;
using System.Collections.Generic;

namespace Raygun4Xamarin.Forms
{
    public class RaygunSettings
    {
        public RaygunSettings(string apiKey)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; }
        public string ApplicationVersion { get; set; }
    }

    public class RaygunUserInfo
    {
        public RaygunUserInfo() { }
        public RaygunUserInfo(string identifier) => Identifier = identifier;
        public string Identifier { get; set; }
    }

    public enum RaygunBreadcrumbLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public class RaygunBreadcrumb
    {
        public string Message { get; set; }
        public string Category { get; set; }
        public RaygunBreadcrumbLevel Level { get; set; }
        public Dictionary<string, object> CustomData { get; set; }
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
    }

    public class RaygunReportDetails
    {
        public string Version { get; set; }
        public string Error { get; set; }
        public List<string> Tags { get; set; }
        public string User { get; set; }
        public List<RaygunBreadcrumb> Breadcrumbs { get; set; }
    }

    public class RaygunReport
    {
        public DateTimeOffset OccurredOn { get; set; } = DateTimeOffset.UtcNow;
        public RaygunReportDetails Details { get; set; } = new RaygunReportDetails();
    }

    public class RaygunBeforeSendingCrashReportEventArgs : EventArgs
    {
        public RaygunBeforeSendingCrashReportEventArgs(RaygunReport report) => Report = report;
        public RaygunReport Report { get; }
        public bool Cancel { get; set; }
    }
}
