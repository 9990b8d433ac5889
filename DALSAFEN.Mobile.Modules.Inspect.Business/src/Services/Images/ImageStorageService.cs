using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Images;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System;


namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Images
{
    /// <summary>
    /// Stores photos and signatures in fixed folders under the user's documents folder.
    /// </summary>
    internal class ImageStorageService : IImageStorageService
    {
        public string SignatureFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "Signatures");

        public string PhotoFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "Photos");

        public void DeleteImageFile(string filename)
        {
            // Blank or missing names are silently ignored, so calling this twice is harmless.
            if (!string.IsNullOrWhiteSpace(filename) && File.Exists(filename))
            {
                Log.Info("Delete image file [" + filename + "]");
                File.Delete(filename);
            }
        }

        public byte[] GetImageBytes(string filename)
        {
            Log.Info("Reading bytes from [" + filename + "]");
            // A blank name gives an empty array rather than an exception.
            if (string.IsNullOrWhiteSpace(filename))
                return Array.Empty<byte>();
            if (!File.Exists(filename))
            {
                // A stored path may no longer be valid, so the bare file name is looked up in the
                // photo folder first, then the signature folder.
                string bareFileName = Path.GetFileName(filename); // strip out prefix path
                string photoPath = Path.Combine(PhotoFolder, bareFileName);
                if (File.Exists(photoPath))
                {
                    Log.Info("Use image file [" + photoPath + "] for [" + filename + "]");
                    filename = photoPath;
                }
                else
                {
                    string signaturePath = Path.Combine(SignatureFolder, bareFileName);
                    if (File.Exists(signaturePath))
                    {
                        Log.Info("Use image file [" + signaturePath + "] for [" + filename + "]");
                        filename = signaturePath;
                    }
                    else
                        return Array.Empty<byte>();
                }
            }
            return File.ReadAllBytes(filename);
        }

        public Task<string> DownloadImageAsync(string url)
        {
            // The TaskCompletionSource will let us return to the caller 
            // as soon as downloadAttemptComplete.SetResult(whatever) is 
            // called (below), allowing this method to run as fire-and-forget
            var downloadAttemptComplete = new TaskCompletionSource<string>();

            // We can't use await without awaiting, 
            // so move it into an asynchronous call on another thread
            _ = Task.Run(async () =>
            {
                // Null is returned to signal failure.
                string localPath = null;
                try
                {
                    // Put it in the photo folder
                    localPath = Path.Combine(PhotoFolder, Path.GetFileName(url));

                    // Throw exception if path invalid
                    string? directoryName = Path.GetDirectoryName(localPath);
                    // The directory is created on first use; a null directory name throws and ends
                    // in the catch below.
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // Store file in local dir, if it doesn't already exist there
                    if (!File.Exists(localPath))
                    {
                        // A file that already exists is reused without checking it; a download that
                        // fails part way removes its partial file.
                        using var httpClient = new HttpClient();
                        using Stream httpStream = await httpClient.GetStreamAsync(url);
                        // CreateNew throws if another download created the file in the meantime;
                        // that is caught and reported as null.
                        using var fileStream = new FileStream(localPath, FileMode.CreateNew);
                        try
                        {
                            httpStream.CopyTo(fileStream);
                        }
                        catch
                        {
                            fileStream.Dispose();
                            File.Delete(localPath);
                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    localPath = null;
                }

                // Return back to the caller with the new file path, or null if it failed
                downloadAttemptComplete.TrySetResult(localPath);
            });
            // The task only completes after the download attempt finishes, and it never faults.
            return downloadAttemptComplete.Task;
        }
    }
}
