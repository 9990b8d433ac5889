// Stand-in for Plugin.Media.Abstractions.MediaFile: a photo file taken by the camera.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>The host's photo is stored upright already, so this is the file as it is.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);
    }
}
