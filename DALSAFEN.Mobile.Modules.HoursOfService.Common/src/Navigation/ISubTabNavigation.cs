using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Navigation
{
    /// <summary>
    /// Interface for a specific subset of navigation functionality:
    /// * Navigating between tabs while NOT being forced back to the root tabstrip level.
    /// This is NOT intended as a general solution for navigating between tabs and
    /// should be used sparingly. It is important that other parts of the app not be written
    /// to depend on being at the root tabstrip level
    /// * Does not involve switching between the root User or SupportUser tab control.
    /// Again, this is not extensible generic navigation and is very specific just to the HoursOfService
    /// pages to let them navigate around within the tab control but not get blown back to the root level
    /// which it currently does for certain events - BUT NOT ALL!
    /// The other pages are written to depend on being able to get back to the root tabstrip level
    /// and should never be modified in such a way that they are no longer compatible with whatever
    /// generic nav mechanism they are written for.
    /// </summary>
    public interface ISubTabNavigation
    {
        /// <summary>
        /// Switch from the current tab of wherever we currently are to a specific
        /// tab. 
        /// </summary>
        /// <remarks>A Type is passed rather than an IViewModel
        /// since it is lighter-weight</remarks>
        void NavigateToTabs(params Type[] tabViewModelTypes);
    }
}
