/*
 * Declares image storage: signature and photo folder paths, deleting or reading a file's bytes by
 * filename, and an async download by URL that returns a string.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Images
{
    public interface IImageStorageService
    {
        string SignatureFolder { get; }

        string PhotoFolder { get; }

        void DeleteImageFile(string filename);

        byte[] GetImageBytes(string filename);

        Task<string> DownloadImageAsync(string url);
    }
}
