// Stand-in for Xamarin.Essentials.AppInfo: plain values (the host may set them).
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName { get; set; } = "com.dalsafen.inthefield";
        public static string Name { get; set; } = "InTheField";
        public static string VersionString { get; set; } = "1.0.0";
        public static string BuildString { get; set; } = "1";
    }
}
