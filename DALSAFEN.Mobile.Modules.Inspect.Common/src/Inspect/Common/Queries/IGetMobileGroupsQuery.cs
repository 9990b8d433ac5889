using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for the mobile groups cached on the device.
    /// </summary>
    public interface IGetMobileGroupsQuery : IQuery
    {
    }
}
