/*
 * Declares async handling of an unverified inspection: fetching one, verifying it with signature
 * bytes, and saving a list of unresolved component ids against an inspection id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections
{
    public interface IUnverifiedInspectionService
    {
        Task<IInspection> GetUnverifiedInspectionAsync();

        Task VerifyInspectionAsync(IInspection inspection, byte[] signatureBytes);

        Task SaveUnresolvedComponents(int inspectionId, List<int> componentIds);
    }
}
