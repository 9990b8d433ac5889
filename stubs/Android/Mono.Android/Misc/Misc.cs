// Stand-in for small parts of Mono.Android: Android.Manifest permission names, Android.Content.PM / Res enums,
// Android.Views display, Android.Graphics.Drawables.Icon, Java.Lang.Class.
using System;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9
    }

    [Flags]
    public enum ForegroundService
    {
        TypeDataSync = 1,
        TypeLocation = 8
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public class Display
    {
        public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Graphics.Drawables
{
    public class Icon
    {
        private Icon(int resId)
        {
            ResId = resId;
        }

        public int ResId { get; }

        public static Icon CreateWithResource(Android.Content.Context context, int resId) => new Icon(resId);
    }
}

namespace Java.Lang
{
    public class Class
    {
        private Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);
    }
}
