using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.App.States;
using DALSAFEN.Mobile.Modules.Locate.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Locate;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace DALSAFEN.Tests.Screens
{
    /// <summary>The locate module's status screen on the headless platform against the stub server.</summary>
    [Collection(StubServerCollection.Name)]
    public sealed class LocateScreenTests : IDisposable
    {
        private readonly StubServerFixture _server;
        private readonly PhoneServices _phone;

        public LocateScreenTests(StubServerFixture server)
        {
            _server = server;
            _phone = new PhoneServices(server.Instance);
        }

        public void Dispose() => _phone.Dispose();

        [Fact]
        public async Task StatusScreen_ShowsTheEnrollmentCodeFromTheServer_AndThePairingOnceTheServerPairsIt()
        {
            var attempt = await _phone.GetInstance<ILoginService>().TryLoginAsync(new PinLogin());
            Assert.True(attempt.IsLoginSuccessful);

            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = new Screens(new PhoneResolver(_phone));
                await screens.StateMachine.TransitionToAsync<LocateStatusState>();
                // The code the server gave this phone is on the screen.
                var page = await screens.WaitForPage<LocateStatusView>(p => Shown(p, "Not Paired") && Shown(p, ServerCode()));

                using (var client = new HttpClient())
                {
                    var body = new JObject { ["shortCode"] = ServerCode(), ["assetId"] = 1 }.ToString();
                    (await client.PostAsync(_server.Url + "/field/device-enrollments", new StringContent(body, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                }
                Screens.Tap(Screens.Elements(page).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                    && Screens.Elements(v).OfType<Label>().Any(l => l.Text == "Not Paired")));
                await screens.WaitForPage<LocateStatusView>(p => Shown(p, "Paired OK") && !Shown(p, "Not Paired"));
            });
        }

        private string ServerCode() =>
            (string)_server.Store.Find("deviceEnrollments", e => (string)e["DeviceId"] == _phone.DeviceId)?["ShortCode"];

        private static bool Shown(Page page, string text) =>
            text != null && Screens.Elements(page).OfType<Label>().Any(l => l.Text == text && Visible(l));

        private static bool Visible(Element element) =>
            element == null || element is Page || (element is VisualElement v && v.IsVisible && Visible(element.Parent));

        /// <summary>The phone's services as the screens resolve them.</summary>
        private sealed class PhoneResolver : IDependencyContainer
        {
            private readonly PhoneServices _phone;

            public PhoneResolver(PhoneServices phone) => _phone = phone;

            public object GetInstance(Type type) =>
                typeof(PhoneServices).GetMethod(nameof(PhoneServices.GetInstance)).MakeGenericMethod(type).Invoke(_phone, null);

            public TService GetInstance<TService>() where TService : class => _phone.GetInstance<TService>();
        }

        private sealed class PinLogin : ILoginServiceRequest
        {
            public string DeviceId => "test-phone";
            public int MobileGroupId => 101;
            public string OperatorPIN => "1234";
            public bool ShouldEndCurrentSession => true;
        }
    }
}
