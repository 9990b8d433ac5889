/*
 * Query for app version status by product, platform and version number.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface IAppVersionStatusQuery : IQuery
    {
        string Product { get; }
        string Platform { get; }
        string VersionNumber { get; }
    }
}
