using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    /// <summary>
    /// Asks for the statuses queued in the local store.
    /// </summary>
    public interface IGetDeviceStatus : IQuery
    {
    }
}
