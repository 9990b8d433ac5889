// Stand-in for Android.Content.PM.PackageManager and PackageInfo (Mono.Android): only the app's first install time,
// which is the phone's first start (the time the first call asked for it, kept in the phone's data folder, $HOME).
using System;
using System.IO;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long FirstInstallTime { get; internal set; }
    }

    public class PackageManager
    {
        private static readonly object Lock = new object();

        internal static PackageManager Instance { get; } = new PackageManager();

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "first-install-time");
            lock (Lock)
            {
                if (!File.Exists(file))
                    File.WriteAllText(file, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
                return new PackageInfo { FirstInstallTime = long.Parse(File.ReadAllText(file)) };
            }
        }
    }
}
