/*
 * Writes timestamped log lines to the console and appends them to a daily text file in a Logs
 * folder under the documents folder, with fatal entries going to a separate daily file. Every
 * public level method ends in Write, which drops entries below LogLevel and serializes file
 * appends with a lock. The constructor creates the folder, deletes logs past MaxLogAge and then
 * sets the level to Error, so lower-level entries are dropped until LogLevel is lowered.
 */
using System;
using System.IO;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business
{
    public class Logger : ILogger
    {
        /// <summary>
        /// Every log file name starts with this date format; its fixed-width year, month and day
        /// order makes names sort by date as plain strings, which DeleteOldLogs and IsCurrentLog
        /// rely on.
        /// </summary>
        private const string _logNamePrefixFormat = "yyyy-MM-dd";

        public string LogFolder { get; private set; }

        private LogEventLevel _logLevel;
        public LogEventLevel LogLevel
        {
            get
            {
                return _logLevel;
            }
            set
            {
                if(LogLevel != value)
                {
                    _logLevel = value;
                    // The change is written at the new level, so it always passes the filter in
                    // Write, since a severity equal to LogLevel is not below it.
                    Write(null, $"Log level is now {_logLevel}", value);
                }
            }
        }

        private readonly TimeSpan MaxLogAge = TimeSpan.FromDays(7);//7 days

        public Logger()
        {
            var localAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            LogFolder = Path.Combine(localAppDataDirectory, "Logs");
            Directory.CreateDirectory(LogFolder);
            DeleteOldLogs();
            _logLevel = LogEventLevel.Error;
        }
        public void Debug(string message, object source = null)
        {
            Write(source?.ToString(), message, LogEventLevel.Debug);
        }

        public void Info(string message, object source = null)
        {
            Write(source?.ToString(), message, LogEventLevel.Information);
        }

        /// <summary>
        /// Unlike the other overloads, this one logs the source's type name rather than its
        /// ToString() value.
        /// </summary>
        public void Info(object source, string message)
        {
            var sourceName = source?.GetType().Name;
            Write(sourceName, message, LogEventLevel.Information);
        }

        public void Warning(string message, object source = null)
        {
            Write(source?.ToString(), message, LogEventLevel.Warning);
        }

        /// <summary>
        /// The source is the type declaring the method that threw; with a null exception both
        /// message and source are null.
        /// </summary>
        public void Warning(Exception err)
        {
            Warning(err?.ToString(), err?.TargetSite?.DeclaringType);
        }

        public void Fatal(string message, object source = null)
        {
            Write(source?.ToString(), message,LogEventLevel.Fatal, true);
        }

        public void Fatal(Exception err)
        {
            Fatal(err?.ToString(), err?.TargetSite?.DeclaringType);
        }

        public void Fatal(Exception err, string message)
        {
            Fatal(message);
            Fatal(err?.ToString(), err?.TargetSite?.DeclaringType);
        }

        /// <summary>
        /// True for any .txt file directly in LogFolder whose name starts with today's date, so it
        /// matches both the _log and the _fatal file; the extension check ignores case.
        /// </summary>
        public bool IsCurrentLog(string path)
        {
            return Path.GetDirectoryName(path) == LogFolder &&
                Path.GetFileName(path).StartsWith(DateTime.Now.ToString(_logNamePrefixFormat) ?? "") &&
                Path.GetExtension(path).ToLower() == ".txt";
        }

        private void Write(object source, string message, LogEventLevel severity, bool isFatal = false)
        {
            if (severity < LogLevel)
                return;

            message = $"{DateTime.Now:yyyy:MM:dd HH:mm:ss:ff} {severity.ToString()[0]} {source}| {message}";

            Console.WriteLine(message);
            // Any I/O failure is printed to the console, and that entry never reaches the file.
            lock (this)
            {
                try
                {
                    var fileName = DateTime.Now.ToString(_logNamePrefixFormat) + "_log.txt";
                    if (isFatal)
                        fileName = DateTime.Now.ToString(_logNamePrefixFormat) + "_fatal.txt";
                    fileName = Path.Combine(LogFolder, fileName);

                    using (var writer = new StreamWriter(fileName, true))
                        writer.WriteLine(message);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        private void DeleteOldLogs()
        {
            // The cutoff is midnight today minus seven days, and a file is deleted when its name
            // compares below the cutoff date string: a log named for eight days ago goes, while
            // "<cutoff>_log.txt" sorts after "<cutoff>" and stays.
            DateTime deleteTime = DateTime.Now.Date.Subtract(MaxLogAge);
            var pathTimePrefix = deleteTime.ToString(_logNamePrefixFormat);

            var path = LogFolder;
            foreach (var filePath in Directory.GetFiles(path))
            {
                try
                {
                    if (String.Compare(Path.GetFileName(filePath), pathTimePrefix) < 0)
                    {
                        File.Delete(filePath);
                        Debug("Deleted log file: " + Path.GetFileName(filePath));
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex);
                }
            }
        }
    }
}
