/*
 * Query that requests installation information for a product name.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface IInstallationInfoQuery : IQuery
    {
        string ProductName { get; }
    }
}
