using System;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// The text shown for a violation or warning, with the violation it tells of and the time
    /// zone of the rules it was found under.
    /// </summary>
    public class ViolationMessage
    {
        public string Message { get; }
        public bool IsWarning { get; }
        public IViolationWarningBase Source { get; }
        public TimeZoneInfo TimeZone { get; }

        public ViolationMessage(string message, bool isWarning, IViolationWarningBase source, TimeZoneInfo timeZone)
        {
            Message = message;
            IsWarning = isWarning;
            Source = source;
            TimeZone = timeZone;
        }
    }
}
