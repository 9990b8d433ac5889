/*
 * Declares two async uploads keyed by inspection id: one for the inspection itself and one for its
 * images.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders
{
    public interface IInspectionUploader
    {
        Task UploadInspectionById(int inspectionId);

        Task UploadImagesByInspectionId(int inspectionId);
    }
}
