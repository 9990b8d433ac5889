using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.XamarinForms.Styles;
using DALSAFEN.Shared.XamarinForms.ValueConverters;
using DALSAFEN.Tests.Framework;
using Rg.Plugins.Popup.Services;
using SimpleInjector;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace DALSAFEN.Tests.Screens
{
    /// <summary>
    /// The phone's screen for a module's states and view models: a state machine (the app's shell
    /// stands beside it) showing pages in a navigation page that is the application's main page,
    /// with the application resources the app's App.xaml gives, alerts answered as the tests say,
    /// and the module's services behind it. What the phone's own project supplies (camera, files,
    /// nearby assets) is played here.
    /// </summary>
    internal sealed class Screens : IDependencyContainer, IDisposable
    {
        private readonly Container _container = new Container();
        private readonly IDependencyContainer _services;

        public Screens(IDependencyContainer services, params AutoMapper.Profile[] mappingProfiles)
        {
            _services = services;
            UseAppResources();
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.EnableAutoVerification = false;
            _container.Options.SuppressLifestyleMismatchVerification = true;
            // Contracts come from the module's services unless the screen plays them itself.
            _container.ResolveUnregisteredType += (sender, e) =>
            {
                if (!e.Handled && (e.UnregisteredServiceType.IsInterface || e.UnregisteredServiceType.IsAbstract))
                    e.Register(() => _services.GetInstance(e.UnregisteredServiceType));
            };
            var viewModelFactory = new ViewModelFactory(this);
            var viewFactory = new ViewFactory(viewModelFactory, PopupNavigation.Instance, new TestPlatformServices());
            StateMachine = new ScreenStateMachine(this, viewModelFactory, viewFactory);
            _container.RegisterInstance<IDependencyContainer>(this);
            _container.RegisterInstance<IStateMachine>(StateMachine);
            _container.RegisterInstance<IViewModelFactory>(viewModelFactory);
            _container.RegisterInstance<IViewFactory>(viewFactory);
            // The framework's own alert service (internal to it), shown on this screen.
            _container.RegisterInstance((IPopUpService)Activator.CreateInstance(
                typeof(ViewFactory).Assembly.GetType("DALSAFEN.Shared.Mobile.Framework.Services.PopUpService"), this, viewFactory));
            // Messages to other modules (none beside this one here).
            _container.Collection.Register<Shared.Mobile.Framework.Common.MessageHandler.IMessageHandler>(Type.EmptyTypes);
            _container.RegisterSingleton<Shared.Mobile.Framework.Common.MessageHandler.IMessageDispatcher, Shared.Mobile.Framework.MessageHandler.BaseMessageDispatcher>();
            _container.RegisterInstance<IPhotoCaptureService>(Camera);
            _container.RegisterInstance<IFileSystem>(new DeviceFiles());
            _container.RegisterInstance<IAssetScanService>(new NoAssetsInRange());
            var mapperConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.ShouldMapMethod = m => false;
                foreach (var profile in mappingProfiles)
                    cfg.AddProfile(profile);
            });
            _container.RegisterInstance<IMapper>(new Mapper(mapperConfiguration));

            Navigation = new NavigationPage(new ContentPage());
            Application.Current.MainPage = Navigation;
            StateMachine.SetNavigator(new NavigationPageNavigator(Navigation));
            Forms.MainThread.UnhandledException += OnUnhandledException;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Add(alert.Title);
                alert.SetResult(AnswerAlert(alert));
            });
        }

        public ScreenStateMachine StateMachine { get; }

        public NavigationPage Navigation { get; }

        public Page CurrentPage => Navigation.CurrentPage;

        public PhoneCamera Camera { get; } = new PhoneCamera();

        /// <summary>Titles of the alerts shown, in order.</summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>The user's answer to an alert with two buttons (default: accept).</summary>
        public Func<AlertArguments, bool> AnswerAlert { get; set; } = alert => true;

        public object GetInstance(Type type) => _container.GetInstance(type);

        public TService GetInstance<TService>() where TService : class => _container.GetInstance<TService>();

        /// <summary>Exceptions that escaped UI work (commands, appearing) on the main thread.</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        private void OnUnhandledException(object sender, Exception e) => Errors.Add(e);

        public void Dispose()
        {
            Forms.MainThread.UnhandledException -= OnUnhandledException;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        /// <summary>Waits (on the main thread) until the page on top is a TPage and the probe holds.</summary>
        public async Task<TPage> WaitForPage<TPage>(Func<TPage, bool> ready = null) where TPage : Page
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                if (CurrentPage is TPage page && (ready == null || ready(page)))
                    return page;
                Assert.True(DateTime.UtcNow < until, $"Timed out waiting for {typeof(TPage).Name}; the screen shows {CurrentPage?.GetType().Name}, alerts: {string.Join(" | ", Alerts)}, errors: {string.Join(" | ", Errors)}");
                await Task.Delay(50);
            }
        }

        /// <summary>The elements of a page (or of a template's content), depth first.</summary>
        public static IEnumerable<Element> Elements(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Elements));

        public static IEnumerable<string> Texts(Element root) =>
            Elements(root).OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text).Where(t => !string.IsNullOrEmpty(t));

        /// <summary>Taps a button (by its text) as the user would.</summary>
        public static void Tap(Element root, string buttonText)
        {
            var button = Elements(root).OfType<Button>().First(b => b.Text == buttonText && b.IsEnabled);
            button.Command.Execute(button.CommandParameter);
        }

        /// <summary>Runs the tap gesture of an element.</summary>
        public static void Tap(View view)
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            tap.Command.Execute(tap.CommandParameter);
        }

        /// <summary>The application resources the app's App.xaml merges and declares.</summary>
        private static void UseAppResources()
        {
            var resources = Application.Current.Resources;
            if (resources.ContainsKey("InverseBooleanConverter"))
                return;
            resources.MergedDictionaries.Add(new Colors());
            resources.MergedDictionaries.Add(new Styles());
            // The IS_* colours, which App.xaml gets from the HOS module's styles (the same as the inspect module's).
            resources.MergedDictionaries.Add(new Mobile.Modules.Inspect.App.Styles());
            resources.Add("InverseBooleanConverter", new InverseBooleanConverter());
            resources.Add("InverseBoolean", new InverseBooleanConverter());
            resources.Add("ListIsEmptyConverter", new ListIsEmptyConverter());
            resources.Add("ListIsNotEmptyConverter", new ListIsNotEmptyConverter());
            resources.Add("HideWhenNullOrWhiteSpaceConverter", new HideWhenNullOrWhiteSpaceConverter());
            resources.Add("IsNotNullConverter", new IsNotNullConverter());
            resources.Add("IsNullConverter", new IsNullConverter());
            resources.Add("AllTrueConverter", new AllTrueMultiConverter());
            resources.Add("Primary", Color.FromHex("#104572"));
            resources.Add("PrimaryDark", Color.FromHex("#05355F"));
        }

        internal sealed class ScreenStateMachine : BaseStateMachine
        {
            public ScreenStateMachine(IDependencyContainer container, IViewModelFactory viewModelFactory, IViewFactory viewFactory)
                : base(container, viewModelFactory, viewFactory) { }

            public bool RootMenuShown { get; private set; }

            public override Task TransitionToLogout(object initalData = null, bool forceLogout = false) => Task.CompletedTask;

            public override Task TransitionToRootMenuAsync()
            {
                RootMenuShown = true;
                return Task.CompletedTask;
            }
        }

        /// <summary>The phone's camera: each capture writes a small picture into the app's photo folder.</summary>
        internal sealed class PhoneCamera : IPhotoCaptureService
        {
            public static readonly byte[] Picture = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 7, 7, 7 };

            public bool IsCameraAvailable => true;

            public Task<bool> CheckPermissions() => Task.FromResult(true);

            public Task<string> StartPhotoCaptureAsync()
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Photos");
                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, $"{Guid.NewGuid()}.jpg");
                File.WriteAllBytes(file, Picture);
                return Task.FromResult(file);
            }
        }

        private sealed class DeviceFiles : IFileSystem
        {
            public void CreateDirectory(string path) => Directory.CreateDirectory(path);
            public void DeleteFile(string path) => File.Delete(path);
            public bool FileExists(string path) => File.Exists(path);
            public Stream OpenFile(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);
        }

        /// <summary>The phone's radio with no asset in range.</summary>
        private sealed class NoAssetsInRange : IAssetScanService
        {
            public event Action<IAsset> AssetDiscovered { add { } remove { } }

            public Task ScanForAssets(CancellationToken? cancellationToken = null) => Task.CompletedTask;

            public void SetAssetList(IEnumerable<IAsset> assetList) { }
        }
    }
}
