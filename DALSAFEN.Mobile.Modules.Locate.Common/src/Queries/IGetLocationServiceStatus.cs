using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    /// <summary>
    /// Asks for the location-service statuses in the local store.
    /// </summary>
    public interface IGetLocationServiceStatus : IQuery
    {
    }
}
