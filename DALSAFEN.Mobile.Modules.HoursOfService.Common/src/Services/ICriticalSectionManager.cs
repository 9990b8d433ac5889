using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    /// <summary>
    /// A "critical section" (in reference to Mini-Core) is a class region that
    /// requires some kind of expensive timeframe to accomplish but also
    /// must occur synchronously in terms of coordinate events between multiple
    /// consumers all of which may want to request the same thing.
    /// A "critical section" would be something like checking if there is an active
    /// bluetooth connection to a vehicle or not (because we don't want multiple
    /// services all hearing about a disconnect at once and trying to do the same
    /// dispose/pause/reconnect register for ignitionstatechanged handler event
    /// simultaneously
    /// </summary>
    public interface ICriticalSectionManager
    {
        /// <summary>
        /// Returns false when the section is not obtained within the timeout. A null timeout uses
        /// the implementation default.
        /// </summary>
        Task<bool> TryEnterSectionAsync(string sectionName, int? timeout = null);

        /// <summary>
        /// Callers must call this after every successful TryEnterSectionAsync, or the section stays
        /// busy for everyone else.
        /// </summary>
        void ExitSection(string sectionName);
        bool IsBusy(string sectionName);
    }
}
