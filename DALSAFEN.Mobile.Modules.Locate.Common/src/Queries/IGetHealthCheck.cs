using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    /// <summary>
    /// Asks for the stored health check.
    /// </summary>
    public interface IGetHealthCheck : IQuery
    {
    }
}
