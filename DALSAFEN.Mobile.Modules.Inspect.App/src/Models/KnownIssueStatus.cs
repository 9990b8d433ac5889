/*
 * Integer codes for a known issue's status, from New (1) to NoWorkNecessary (4).
 */
namespace DALSAFEN.Mobile.Modules.Inspect.App.Models
{
    public static class KnownIssueStatus
    {
        public const int New = 1;
        public const int InProgress = 2;
        public const int Completed = 3;
        public const int NoWorkNecessary = 4;
    }
}
