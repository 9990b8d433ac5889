// Stand-in for Plugin.Media's camera: "taking a photo" copies the photo file the host supplies (PhotoFile, or the
// DALSAFEN_CAMERA_PHOTO environment variable) to the file the options name; without one there is no camera.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        /// <summary>The photo the camera takes, set by the host.</summary>
        public static string PhotoFile { get; set; } = Environment.GetEnvironmentVariable("DALSAFEN_CAMERA_PHOTO");

        public bool IsCameraAvailable => PhotoFile != null && File.Exists(PhotoFile);

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
                return Task.FromResult<MediaFile>(null);
            var folder = Path.Combine(Path.GetTempPath(), "dalsafen-camera", options?.Directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, options?.Name ?? $"{Guid.NewGuid()}.jpg");
            File.Copy(PhotoFile, path, true);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
