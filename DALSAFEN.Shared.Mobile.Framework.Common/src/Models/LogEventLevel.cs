/*
 * Log severities ordered from Verbose (0) up to Fatal (5) by implicit numbering.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public enum LogEventLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
