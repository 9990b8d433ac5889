namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    /// <summary>
    /// The view model of the co-driver's tab (registered by the HOS screens module).
    /// </summary>
    public interface ICoDriverViewModel
    {
    }
}
