/*
 * Declares an async upload of one checkpoint's image, keyed by the checkpoint id plus component
 * and inspection server ids.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders
{
    public interface ICheckpointImageUploader
    {
        Task UploadImageByCheckpointId(int checkpointId, int componentServerId, int inspectionServerId);
    }
}
