/*
 * Appends each log event as a line to a text file in a Logs folder under the user's documents.
 * Each file is named by its creation time as yyyy-MM-dd_HHmmss_log.txt. Construction creates the
 * folder and deletes rolling logs older than seven days. On every Emit the newest file for today
 * is reused, unless none exists or it has grown past MaxDailyLogFileSize. In that case a new
 * timestamped file is started, and today's older files are deleted first. Writes are serialized by
 * locking on the instance, and write failures go to the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Logging
{
    public class FileSink : ILoggingSink
    {
        private const string _logNamePrefixFormat = "yyyy-MM-dd_HHmmss";
        private const string _logNameDayPrefixFormat = "yyyy-MM-dd";
        /// <summary>
        /// This matches the names produced by GetNewLogFilePath, so other files in the folder are
        /// never deleted by age.
        /// </summary>
        private const string _oldLogSearchRegex = @"2[0-9]{3}-[0,1][0-9]-[0-3][0-9]_[0-9]{6}_log\.txt";
        /// <summary>
        /// 5 × 1024 × 1024 bytes.
        /// </summary>
        private const long _5_MB = 5242880;


        private readonly TimeSpan MaxLogAge = TimeSpan.FromDays(7);
        /// <summary>
        /// This value is compared with the current file's length in bytes; only a file strictly
        /// larger than it triggers a new file.
        /// </summary>
        public long MaxDailyLogFileSize { get; set; } = _5_MB;
        public string LogFolder { get; private set; }

        public FileSink()
        {
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Logs");
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(LogFolder);
            DeleteOldLogs();
        }

        public void Emit(LogEvent logEvent)
        {
            // Emit is also called from DeleteOldLogs during construction, so the deletion notes
            // land in today's log.
            lock (this) {
                try {
                    using (var file = new StreamWriter(GetCurrentRollingLogFilePath(), true)) {
                        file.WriteLine(logEvent);
                    }
                }
                catch (Exception error) {
                    Console.WriteLine(error.ToString());
                }
            }
        }

        public bool IsCurrentLog(string path)
        {
            // The result is compared as a full path, so callers must pass the path in the same
            // form that Directory.GetFiles returns under LogFolder.
            var currentLog = GetTodaysSortedLogFiles()?.Last();
            return path == currentLog;
        }

        private void DeleteOldLogs()
        {
            var today = DateTime.Now.Date;
            var cutoffDate = today.Subtract(MaxLogAge);

            // The cutoff is midnight seven days ago, formatted in the same fixed-width layout as
            // the file names. Every field is zero-padded from the year down, so comparing the
            // strings orders them by time, and any log named before that midnight sorts below the
            // prefix.
            var cutoffPrefix = cutoffDate.ToString(_logNamePrefixFormat);

            foreach (var filepath in Directory.GetFiles(LogFolder)) {
                try {
                    var filename = Path.GetFileName(filepath);

                    //filter rolling log files, but not current one
                    if (Regex.IsMatch(filename, _oldLogSearchRegex)
                        && String.Compare(filename, cutoffPrefix) < 0) {
                        File.Delete(filepath);
                        Emit(LogEvent.Create("Deleted log file: " + Path.GetFileName(filepath), LogEventLevel.Information));
                    }
                }
                catch (Exception ex) {
                    // A failure on one file is logged and the loop continues with the remaining
                    // files.
                    Emit(LogEvent.Create(ex, LogEventLevel.Error));
                }
            }
        }

        private string GetCurrentRollingLogFilePath()
        {
            var files = GetTodaysSortedLogFiles();

            // no log file for today
            if (files?.Any() == false) {
                // A new name is returned; opening it in append mode creates the file.
                return GetNewLogFilePath();
            }

            var current = files.Last();

            // Example with the 5 MB limit: today has A and a 6 MB B. A is deleted, B is kept, and
            // a new C is returned, which becomes the newest file for later writes.
            if (new FileInfo(current).Length > MaxDailyLogFileSize) {
                if (files.Count() > 1) {
                    foreach (var filepath in files) {
                        if (filepath != files.Last()) {
                            try {
                                File.Delete(filepath);
                            }
                            catch (Exception error) {
                                Console.WriteLine($"Failed to delete {filepath}: {error}");
                            }
                        }
                    }
                }
                return GetNewLogFilePath();
            }

            return current;
        }

        private string GetNewLogFilePath()
        {
            // Two rollovers within the same second produce the same name, so both write to one
            // file.
            return Path.Combine(LogFolder,
                DateTime.Now.ToString(_logNamePrefixFormat) + "_log.txt");
        }

        private System.Collections.Generic.IEnumerable<string> GetTodaysSortedLogFiles()
        {
            // A full name such as yyyy-MM-dd_HHmmss_log.txt is 25 characters, so the length test
            // excludes shorter .txt files that merely start with today's date. Sorting by path
            // orders today's files by creation time.
            return Directory.GetFiles(LogFolder, "*.txt")
                .Where(filename => Path.GetFileName(filename).StartsWith(
                    DateTime.Now.ToString(_logNameDayPrefixFormat))
                        && Path.GetFileName(filename).Length > 24)
                .OrderBy(filename => filename);
        }
    }
}
