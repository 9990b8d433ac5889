// Stand-in for Plugin.Media.Abstractions.StoreCameraMediaOptions and PhotoSize: where the camera stores the photo.
namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        MaxWidthHeight,
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
        public bool RotateImage { get; set; } = true;
        public bool SaveMetaData { get; set; } = true;
    }
}
