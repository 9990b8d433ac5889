// Stand-in for Android.OS (Mono.Android): the phone's Android version (set by the device host), bundles, binders,
// handlers, wake locks and the process.
using System;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone's API level (Android 12 unless the device host says otherwise).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.S;
        }
    }

    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public class Handler
    {
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1
    }

    public class PowerManager
    {
        internal static PowerManager Instance { get; } = new PowerManager();

        private static int _held;

        /// <summary>How many wake locks are held now.</summary>
        public static int HeldWakeLocks => _held;

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public class WakeLock
        {
            internal WakeLock(string tag)
            {
                Tag = tag;
            }

            public string Tag { get; }

            public bool IsHeld { get; private set; }

            public void Acquire()
            {
                if (!IsHeld)
                {
                    IsHeld = true;
                    Interlocked.Increment(ref _held);
                }
            }

            public void Release()
            {
                if (!IsHeld)
                    throw new InvalidOperationException("WakeLock under-locked " + Tag);
                IsHeld = false;
                Interlocked.Decrement(ref _held);
            }
        }
    }

    public static class Process
    {
        /// <summary>
        /// What killing the app's process does: by default this process ends; the device host may set it to end
        /// only the app it runs.
        /// </summary>
        public static Action<int> KillHandler { get; set; } = pid => Environment.Exit(0);

        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) => KillHandler(pid);
    }
}
