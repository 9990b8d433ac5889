/*
 * Version status values, from Supported through OutOfDate to NotSupported, and a service that
 * returns the status for a product.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Security
{
    public enum AppVersionStatus
    {
        Supported,
        OutOfDate,
        NotSupported
    }

    public interface IAppVersionStatusService
    {
        Task<AppVersionStatus> GetAppVersionStatusAsync(string product);
    }
}
