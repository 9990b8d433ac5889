/*
 * Uploads all logs or one file with a MIME type, returning a string for each upload.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface ILogUploader
    {
        Task<string> UploadAllLogsAsync();

        Task<string> UploadLogFileAsync(string path, string mimeType);
    }
}
