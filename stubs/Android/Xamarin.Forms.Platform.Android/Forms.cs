// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): Init installs the headless platform that
// plays the phone's Xamarin.Forms platform: platform services with one main-thread dispatcher, a ticker, the
// system resources and the application properties store (in the device data folder).
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        private static readonly object InitLock = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>The main-thread dispatcher of the headless platform (null before Init).</summary>
        public static MainThreadDispatcher MainThread { get; private set; }

        /// <summary>Installs the headless platform; later calls do nothing.</summary>
        public static void Init()
        {
            lock (InitLock)
            {
                if (IsInitialized)
                    return;

                MainThread = new MainThreadDispatcher();
                Device.PlatformServices = new HeadlessPlatformServices(MainThread);
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
                DependencyService.Register<IDeserializer, PropertiesDeserializer>();
                IsInitialized = true;
            }
        }
    }
}
