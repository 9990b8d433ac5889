using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    /// <summary>
    /// The container scans every loaded DALSAFEN assembly, so the test composes it in its own
    /// load context holding only the framework (Shared.Mobile.Framework, its Common and Shared.MQTT) and this test assembly: the other
    /// modules other tests load stay out of the scan.
    /// </summary>
    public class DependencyContainerTests
    {
        private class FrameworkOnlyContext : AssemblyLoadContext
        {
            private static readonly string[] Shared = { "DALSAFEN.Shared.Mobile.Framework", "DALSAFEN.Shared.Mobile.Framework.Common", "DALSAFEN.Shared.MQTT", "DALSAFEN.Tests" };

            public FrameworkOnlyContext() : base("framework-only") { }

            protected override Assembly Load(AssemblyName name)
            {
                var isDalsafen = name.Name.StartsWith("DALSAFEN");
                if ((isDalsafen && Array.IndexOf(Shared, name.Name) < 0) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft")
                    || name.Name.StartsWith("xunit") || name.Name == "netstandard" || name.Name == "mscorlib")
                {
                    return null;
                }
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        [Fact]
        public void ComposesWithTheFrameworkRegistrationsAndResolvesTheStateMachine()
        {
            var context = new FrameworkOnlyContext();
            var testAssembly = context.LoadFromAssemblyPath(typeof(DependencyContainerTests).Assembly.Location);
            var compose = testAssembly.GetType(typeof(ContainerProbe).FullName).GetMethod(nameof(ContainerProbe.Compose));

            var resolved = (string)compose.Invoke(null, null);

            Assert.Equal(nameof(ProbeStateMachine) + " " + nameof(CommandQueryRunner), resolved);
        }
    }

    /// <summary>Runs inside the framework-only load context.</summary>
    public static class ContainerProbe
    {
        public static bool Composing { get; private set; }

        public static string Compose()
        {
            HeadlessForms.Init();
            Composing = true;
            try
            {
                var container = new DependencyContainer();
                return container.GetInstance<IStateMachine>().GetType().Name + " " + container.GetInstance<ICommandQueryRunner>().GetType().Name;
            }
            finally
            {
                Composing = false;
            }
        }
    }

    public class ProbeStateMachine : BaseStateMachine
    {
        public ProbeStateMachine(IDependencyContainer container, IViewModelFactory viewModelFactory, IViewFactory viewFactory)
            : base(container, viewModelFactory, viewFactory) { }

        public override Task TransitionToLogout(object initalData = null, bool forceLogout = false) => Task.CompletedTask;
        public override Task TransitionToRootMenuAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// What the app and the phone register beside the framework; inert unless the probe is
    /// composing, so containers built by other tests do not get it.
    /// </summary>
    public class ProbeHostDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            if (!ContainerProbe.Composing)
                return;
            container.RegisterSingleton<IPlatformServices, TestPlatformServices>();
            container.RegisterSingleton<IDeviceInfoAccessor, TestDeviceInfoAccessor>();
            container.RegisterSingleton<IAppInfoService, TestAppInfoService>();
            container.RegisterSingleton<ITokenAccessor, TestTokenAccessor>();
            container.RegisterSingleton<IServiceUriProvider, TestServiceUriProvider>();
            container.RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            container.RegisterSingleton<ICommandQueryRunner, CommandQueryRunner>();
            container.RegisterSingleton<IStateMachine, ProbeStateMachine>();
            // The app always has modules; the probe has none.
            container.RegisterSingleton<System.Collections.Generic.IEnumerable<DALSAFEN.Shared.Mobile.Framework.Models.IModule>>(() => new DALSAFEN.Shared.Mobile.Framework.Models.IModule[0]);
        }
    }
}
