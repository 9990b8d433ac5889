/*
 * Writes every log event to the console, sending Error and higher levels to standard error and the
 * rest to standard output.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Logging
{
    public class OutputSink : ILoggingSink
    {
        public long MaxDailyLogFileSize { get; set; }

        public void Emit(LogEvent logEvent)
        {
            // This relies on the ordering of LogEventLevel values, so any level above Error also
            // goes to standard error.
            if (logEvent.Level >= LogEventLevel.Error)
            {
                Console.Error.WriteLine(logEvent);
            }
            else
            {
                Console.WriteLine(logEvent);
            }
        }
    }
}
