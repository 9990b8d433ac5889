/*
 * Logging sink that emits log events, with a settable daily file size limit.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface ILoggingSink
    {
        long MaxDailyLogFileSize { get; set; }

        void Emit(LogEvent logEvent);
    }
}
