using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The list of states a license can be issued in.
    /// </summary>
    public interface IGetStateListQuery : IQuery
    {
    }
}
