/*
 * Asynchronous diagnostic logging at exception, warning and info levels; each level has a plain
 * and a tagged form, and all take a message with params arguments.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IDiagnosticLog
    {
        Task ExceptionAsync(Exception ex, string message, params object[] args);
        Task WarningAsync(string message, params object[] args);
        Task InfoAsync(string message, params object[] args);
        Task TaggedExceptionAsync(Exception ex, string tag, string message, params object[] args);
        Task TaggedWarningAsync(string tag, string message, params object[] args);
        Task TaggedInfoAsync(string tag, string message, params object[] args);
    }
}
