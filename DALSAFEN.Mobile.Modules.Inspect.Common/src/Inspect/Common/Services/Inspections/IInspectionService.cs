/*
 * Declares the two async ways to end an inspection, finalizing or cancelling it; each takes the
 * inspection and returns no value.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections
{
    public interface IInspectionService
    {
        Task FinalizeInspectionAsync(IInspection inspection);
        Task CancelInspectionAsync(IInspection inspection);
    }
}
