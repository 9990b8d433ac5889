// Stand-in for Android.Runtime and Android.Util.Log (Mono.Android): binding markers and logcat. Logcat lines go to
// System.Diagnostics.Trace (the device host may listen).
using System;
using System.Diagnostics;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>The resource ids are the ones compiled into the app's Resource class; nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string priority, string tag, string msg)
        {
            Trace.WriteLine($"{priority}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }
}
