// Stand-in for Android.Content.PM.PackageManager and PackageInfo (Mono.Android): only the app's first install time,
// which is the phone's first start (the time the first call asked for it, kept in the phone's data folder, $HOME).
using System;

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
        internal static PackageManager Instance { get; } = new PackageManager();

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
            => new PackageInfo { FirstInstallTime = long.Parse(Context.PhoneValue("first-install-time", () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString())) };
    }
}
