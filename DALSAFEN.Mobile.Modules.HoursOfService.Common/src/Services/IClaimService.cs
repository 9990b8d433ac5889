using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IClaimService<T> where T : IHosClaim
    {
        /// <summary>
        /// Combined with the prior call to GetAvailableClaimsAsync (which include the comment strings geenrated 
        /// by the backend which are dependent on this driver, at this location, with this amt of logged time remaining, etc)
        /// this will correlate back to the original exception or exemption id to know which one is trying to be claimed so it can mask time appropriately
        /// until the log time has run out
        /// </summary>
        Task ClaimAsync(T exceptionOrExemption, string comment);

        /// <summary>
        /// The claims offered here carry the context for the later ClaimAsync call, so fetch them
        /// before claiming.
        /// </summary>
        Task<IEnumerable<T>> GetAvailableClaimsAsync();
    }
}
