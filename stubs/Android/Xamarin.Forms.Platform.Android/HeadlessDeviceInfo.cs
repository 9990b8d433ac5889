// Part of the Xamarin.Forms.Platform.Android stand-in: the screen facts of the headless phone (a 1080x1920 portrait screen).
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }
}
