// Stand-in for Xamarin.Essentials.FileSystem: the app's data folder is, as on Android, the same folder as
// Environment.SpecialFolder.Personal (on Linux $HOME/Documents; the host points HOME at the device's folder);
// the host may also set AppDataDirectory or the XAMARIN_ESSENTIALS_DATA environment variable.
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
                var folder = _appDataDirectory
                    ?? Environment.GetEnvironmentVariable("XAMARIN_ESSENTIALS_DATA")
                    ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(folder);
                return folder;
            }
            set => _appDataDirectory = value;
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, ".cache")).FullName;
    }
}
