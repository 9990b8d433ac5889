/*
 * Implements the asynchronous diagnostic log interface on top of the static Log, mapping
 * exception, info and warning calls to Log.Error, Log.Info and Log.Warning. Each call writes
 * synchronously and returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DiagnosticLog : IDiagnosticLog
    {
        public Task ExceptionAsync(Exception ex, string message, params object[] args)
        {
            Log.Error(ex, Format(message, args));
            return Task.CompletedTask;
        }

        public Task InfoAsync(string message, params object[] args)
        {
            Log.Info(Format(message, args));
            return Task.CompletedTask;
        }

        public Task TaggedExceptionAsync(Exception ex, string tag, string message, params object[] args)
        {
            Log.Error(ex, Format(message, args));
            return Task.CompletedTask;
        }

        public Task TaggedInfoAsync(string tag, string message, params object[] args)
        {
            Log.Info(Format(message, args));
            return Task.CompletedTask;
        }

        public Task TaggedWarningAsync(string tag, string message, params object[] args)
        {
            Log.Warning(Format(message, args));
            return Task.CompletedTask;
        }

        public Task WarningAsync(string message, params object[] args)
        {
            Log.Warning(Format(message, args));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null or empty message gives an empty string without touching args. Otherwise
        /// string.Format fills the placeholders, so "{0} of {1}" with args 3 and 5 becomes "3 of
        /// 5", and a placeholder beyond the args throws FormatException.
        /// </summary>
        private string Format(string message, params object[] args)
        {
            return string.IsNullOrEmpty(message) ? string.Empty : string.Format(message, args);
        }
    }
}
