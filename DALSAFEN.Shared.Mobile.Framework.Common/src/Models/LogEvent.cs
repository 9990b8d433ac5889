/*
 * Log record whose fields are fixed except Message. Factory shortcuts stamp the current local
 * time, and ToString formats the record as one compact line.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public class LogEvent
    {
        public LogEvent(DateTimeOffset timestamp, LogEventLevel level, Exception exception, string message)
        {
            Timestamp = timestamp;
            Level = level;
            Exception = exception;
            Message = message;
        }

        /// <summary>
        /// This overload defaults to Information with no exception. The exception overload below
        /// defaults to Error with an empty message.
        /// </summary>
        public static LogEvent Create(string message, LogEventLevel level = LogEventLevel.Information)
            => new LogEvent(DateTimeOffset.Now, level, null, message);

        public static LogEvent Create(Exception error, LogEventLevel level = LogEventLevel.Error)
            => new LogEvent(DateTimeOffset.Now, level, error, string.Empty);

        public DateTimeOffset Timestamp { get; }
        public LogEventLevel Level { get; }
        public string Message { get; set; }
        public Exception Exception { get; }

        public override string ToString()
        {
            if (Exception == null)
            {
                // The level is shown by its first letter only, so Information at 14:05:09.47
                // prints as "14:05:09.47 I | text".
                return string.Format("{0:HH:mm:ss.ff} {1} | {2}", Timestamp, Level.ToString()[0], Message);
            }

            // With an exception, its ToString text follows on a new line.
            return string.Format("{0:HH:mm:ss.ff} {1} | {2}\n{3}", Timestamp, Level.ToString()[0], Message, Exception);
        }
    }
}
