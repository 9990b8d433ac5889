/*
 * Static logging front end over Serilog. Initialize reads the level and maximum daily file size
 * from Preferences, falling back to DefaultLogLevel and DefaultLogSize, and builds a new global
 * Serilog logger at that minimum level. It wraps each supplied sink so Serilog events reach it as
 * the framework's LogEvent with the message already rendered. Setting LogLevel or
 * MaxDailyLogFileSize to a new value saves it and reruns Initialize with the registered sinks, so
 * Initialize must have been called first. The message methods forward straight to Serilog's static
 * logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using Serilog.Core;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public static class Log
    {
        private class LogEventSinkWrapper : ILogEventSink
        {
            private readonly ILoggingSink _loggingSink;
            public LogEventSinkWrapper(ILoggingSink loggingSink)
            {
                _loggingSink = loggingSink;
            }
            public void Emit(Serilog.Events.LogEvent sLogEvent)
            {
                _loggingSink.Emit(ToLogEvent(sLogEvent));
            }
        }

        public static ILoggingSink[] RegisteredSinks { get; private set; }
        private const string LOG_LEVEL_KEY = "DALSAFEN.Shared.Mobile.Framework.Logging.Log.LogLevel";
        private const string LOG_SIZE_KEY = "DALSAFEN.Shared.Mobile.Framework.Logging.Log.LogSize";
        public static LogEventLevel DefaultLogLevel;
        private static LogEventLevel _logLevel;

        public static LogEventLevel LogLevel
        {
            get => _logLevel;
            set
            {
                if (_logLevel != value)
                {
                    // The field is set before Preferences.Set, so Initialize, which reads
                    // Preferences again, gets back the same value.
                    _logLevel = value;
                    Preferences.Set(LOG_LEVEL_KEY, (int)_logLevel);
                    Initialize(RegisteredSinks);
                    // The cast maps levels by numeric value, so the framework and Serilog level
                    // enums must use the same numbering.
                    Serilog.Log.Logger.Write((Serilog.Events.LogEventLevel)value, $"Log level is now {value}");
                }
            }
        }


        /// <summary>
        /// 5242880 is 5 × 1024 × 1024; it is used only when Preferences holds no stored size.
        /// </summary>
        public static long DefaultLogSize = 5242880;
        private static long _logSize;

        public static long MaxDailyLogFileSize
        {
            get => _logSize;
            set
            {
                if (_logSize != value)
                {
                    _logSize = value;
                    Preferences.Set(LOG_SIZE_KEY, _logSize);
                    Initialize(RegisteredSinks);
                    // The confirmation is written at the current minimum level, so the new
                    // logger's filter lets it through.
                    Serilog.Log.Logger.Write((Serilog.Events.LogEventLevel)_logLevel, $"Max log file size is now {value}");
                }
            }
        }


        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public static void Verbose(string message)
        {
            Serilog.Log.Verbose(message);
        }

        public static void Debug(string message)
        {
            Serilog.Log.Debug(message);
        }

        public static void Info(string message)
        {
            Serilog.Log.Information(message);
        }

        public static void Warning(string message)
        {
            Serilog.Log.Warning(message);
        }

        public static void Warning(Exception exception, string message = null)
        {
            // A null message is replaced by an empty string because Serilog uses it as the message
            // template.
            Serilog.Log.Warning(exception, message ?? string.Empty);
        }

        public static void Error(string message)
        {
            Serilog.Log.Error(message);
        }

        public static void Error(Exception exception, string message = null)
        {
            Serilog.Log.Error(exception, message ?? string.Empty);
        }
        public static void Fatal(Exception exception, string message = null)
        {
            Serilog.Log.Fatal(exception, message ?? string.Empty);
        }
        public static void Initialize(params ILoggingSink[] sinks)
        {
            // Stored values take priority over the Default fields, so changing DefaultLogLevel
            // matters only when nothing has been saved yet.
            _logLevel = (LogEventLevel)Preferences.Get(LOG_LEVEL_KEY, (int)DefaultLogLevel);
            _logSize = Preferences.Get(LOG_SIZE_KEY, DefaultLogSize);

            var loggerConfig = new LoggerConfiguration().MinimumLevel.Is((Serilog.Events.LogEventLevel)LogLevel);
            // Kept so the property setters, and BaseLogUploader's sink lookup, can reach the same
            // sinks later.
            RegisteredSinks = sinks;
            foreach(var sink in sinks)
            {
                loggerConfig = loggerConfig.WriteTo.Sink(new LogEventSinkWrapper(sink));
                // Every rebuild of the logger passes the current size limit to each sink.
                sink.MaxDailyLogFileSize = MaxDailyLogFileSize;
            }

            Serilog.Log.Logger = loggerConfig.CreateLogger();
        }

        private static LogEvent ToLogEvent(Serilog.Events.LogEvent sLogEvent)
        {
            return new LogEvent(sLogEvent.Timestamp, (LogEventLevel)sLogEvent.Level, sLogEvent.Exception, sLogEvent.RenderMessage());
        }
    }
}
