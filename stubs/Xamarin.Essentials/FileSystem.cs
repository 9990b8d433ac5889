// Stand-in for Xamarin.Essentials.FileSystem: the device's data folder is a folder of this machine,
// chosen by the host (AppDataDirectory setter, or the XAMARIN_ESSENTIALS_DATA environment variable).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static string _appDataDirectory;

        public static string AppDataDirectory
        {
            get
            {
                if (_appDataDirectory == null)
                {
                    _appDataDirectory = Environment.GetEnvironmentVariable("XAMARIN_ESSENTIALS_DATA")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dalsafen-device");
                }
                Directory.CreateDirectory(_appDataDirectory);
                return _appDataDirectory;
            }
            set => _appDataDirectory = value;
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }
}
