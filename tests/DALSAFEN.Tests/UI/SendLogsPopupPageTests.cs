using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Navigation;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Views;
using DALSAFEN.Shared.XamarinForms.ValueConverters;
using DALSAFEN.Tests.Support;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace DALSAFEN.Tests.UI
{
    /// <summary>
    /// The send-logs popup (Shared.Mobile.Framework) as a module opens it: pushed by the view model navigator onto the popup stack,
    /// drawn from its XAML with the shared styles (Shared.XamarinForms) and the app's resources, bound to its view model.
    /// </summary>
    [Collection(DeviceGlobals.Name)]
    public class SendLogsPopupPageTests
    {
        // Shared.Mobile.Framework's Strings.resx (the Strings class is internal to it).
        private const string Title = "Send Logs";
        private const string SentSuccessfully = "The logs were sent.";
        private const string NoInternet = "No internet connection. Please try again when you are online.";

        [Fact]
        public Task Popup_uploads_the_logs_reports_success_and_OK_closes_it() => OnAppMainThread(async () =>
        {
            var uploader = new FakeLogUploader(uploadError: null);
            var (navigator, viewModel) = StartApp(uploader, NetworkAccess.Internet);

            await navigator.PushAsync(typeof(SendLogsPopupViewModel));

            var page = Assert.IsType<SendLogsPopupPage>(Assert.Single(PopupNavigation.Instance.PopupStack));
            Assert.Same(viewModel, page.BindingContext);
            Assert.Equal(1, uploader.Uploads);

            // Resources resolved: page colour from the app, frame and title styles from the shared library.
            Assert.Equal((Color)Application.Current.Resources["BackgroundTransparent"], page.BackgroundColor);
            Assert.Same(Application.Current.Resources["InnerFrame"], Assert.Single(HeadlessForms.Descendants(page).OfType<Frame>()).Style);
            var title = HeadlessForms.Descendants(page).OfType<Label>().First();
            Assert.Equal(Title, title.Text);
            Assert.Same(Application.Current.Resources["HeaderLarge"], title.Style);

            Assert.Equal(new[] { Title, SentSuccessfully }, ShownTexts(page));
            var ok = Assert.Single(HeadlessForms.Descendants(page).OfType<Button>());
            Assert.Equal("OK", ok.Text);
            Assert.True(IsShown(ok));
            Assert.Same(viewModel.CloseCommand, ok.Command);

            ok.Command.Execute(ok.CommandParameter);

            Assert.Empty(PopupNavigation.Instance.PopupStack);
        });

        [Fact]
        public Task Popup_without_internet_shows_the_error_and_sends_nothing() => OnAppMainThread(async () =>
        {
            var uploader = new FakeLogUploader(uploadError: null);
            var (navigator, _) = StartApp(uploader, NetworkAccess.None);

            await navigator.PushAsync(typeof(SendLogsPopupViewModel));

            var page = (SendLogsPopupPage)PopupNavigation.Instance.PopupStack.Single();
            Assert.Equal(0, uploader.Uploads);
            Assert.Equal(new[] { Title, NoInternet }, ShownTexts(page));

            await navigator.PopAsync();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        });

        /// <summary>
        /// Runs the test on the phone's main thread with an application of its own, put back afterwards.
        /// </summary>
        private static Task OnAppMainThread(Func<Task> test) => HeadlessForms.OnMainThread(async () =>
        {
            var previous = Application.Current;
            try
            {
                await test();
            }
            finally
            {
                Application.Current = previous;
            }
        });

        /// <summary>
        /// An application holding the resources the popup looks up (the shared Colors/Styles dictionaries and
        /// the keys InTheField.App's App.xaml adds), with a plain page below, and a navigator built as ViewFactory builds them.
        /// </summary>
        private static (IViewModelNavigator, SendLogsPopupViewModel) StartApp(ILogUploader uploader, NetworkAccess networkAccess)
        {
            var app = new Application();
            app.Resources.MergedDictionaries.Add(new DALSAFEN.Shared.XamarinForms.Styles.Colors());
            app.Resources.MergedDictionaries.Add(new DALSAFEN.Shared.XamarinForms.Styles.Styles());
            app.Resources.Add("InverseBoolean", new InverseBooleanConverter());
            app.Resources.Add("ShowWhenNullOrWhiteSpaceConverter", new ShowWhenNullOrWhiteSpaceConverter());
            app.Resources.Add("HideWhenNullOrWhiteSpaceConverter", new HideWhenNullOrWhiteSpaceConverter());
            app.Resources.Add("Primary", Color.FromHex("#104572"));
            app.Resources.Add("BackgroundTransparent", Color.FromHex("#903F3F3F"));
            Application.Current = app;
            var root = new NavigationPage(new ContentPage());
            app.MainPage = root;

            var viewModel = new SendLogsPopupViewModel(uploader, new FakeNetworkAccess(networkAccess));
            var viewModelFactory = new OneViewModelFactory(viewModel);
            var viewFactory = new ViewFactory(viewModelFactory, PopupNavigation.Instance, null);
            var navigator = new ViewModelNavigator(viewFactory, viewModelFactory, root.Navigation, PopupNavigation.Instance, new XamarinFormsShell(), null);
            return (navigator, viewModel);
        }

        private static bool IsShown(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                    return false;
            }
            return true;
        }

        private static string[] ShownTexts(Page page) =>
            HeadlessForms.Descendants(page).OfType<Label>().Where(IsShown).Select(label => label.Text).ToArray();

        private class FakeLogUploader : ILogUploader
        {
            private readonly string _uploadError;

            public FakeLogUploader(string uploadError) => _uploadError = uploadError;

            public int Uploads { get; private set; }

            public Task<string> UploadAllLogsAsync()
            {
                Uploads++;
                return Task.FromResult(_uploadError);
            }

            public Task<string> UploadLogFileAsync(string path, string mimeType) => Task.FromResult(_uploadError);
        }

        private class FakeNetworkAccess : INetworkAccessAccessor
        {
            public FakeNetworkAccess(NetworkAccess networkAccess) => NetworkAccess = networkAccess;

            public NetworkAccess NetworkAccess { get; }

            public IEnumerable<ConnectionProfile> ConnectionProfiles => Enumerable.Empty<ConnectionProfile>();

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
        }

        private class OneViewModelFactory : IViewModelFactory
        {
            private readonly IViewModel _viewModel;

            public OneViewModelFactory(IViewModel viewModel) => _viewModel = viewModel;

            public T GetViewModel<T>() where T : class, IViewModel => (T)_viewModel;

            public object GetViewModel(Type vmType) => _viewModel;

            public IViewModel GetViewModelForState(IApplicationState state) => _viewModel;

            public Type GetViewModelTypeForState(IApplicationState state) => _viewModel.GetType();
        }
    }
}
