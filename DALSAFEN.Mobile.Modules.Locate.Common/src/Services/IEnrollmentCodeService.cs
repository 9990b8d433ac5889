/*
 * Asynchronously obtains the enrollment code; unlike the matching query, the method takes no
 * device identifier.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IEnrollmentCodeService
    {
        Task<IEnrollmentCode> GetEnrollmentCodeAsync();
    }
}
