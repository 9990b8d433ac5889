using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.XamarinForms.ValueConverters;
using DALSAFEN.Tests.Screens;
using DALSAFEN.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace DALSAFEN.Tests.HoursOfServiceScreens
{
    /// <summary>
    /// The hours-of-service module's screens on the headless platform, driven through its states
    /// and view models as the phone's user drives them, against the stub server (seed: company 101,
    /// operator PIN 1234, motor carrier "North Haulage Inc" with Truck 12).
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class HosScreensTests : IDisposable
    {
        private readonly HosScreenServices _services;

        public HosScreensTests(StubServerFixture server)
        {
            _services = new HosScreenServices(server.Instance);
        }

        public void Dispose() => _services.Dispose();

        [Fact]
        public async Task Checklist_CarrierLicenceVehicleAndTrailer_LeadToTheMainTabs()
        {
            await LoginAsync();
            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = OpenScreens();
                await screens.GetInstance<HoursOfServiceModule>().Init(screens);

                await screens.StateMachine.TransitionToModuleAsync<HoursOfServiceModule>();

                // The only carrier is chosen by itself; the licence comes next.
                var licence = await screens.WaitForPage<DriversLicensePage>(page => List(page.BindingContext, "StateList").Any() && List(page.BindingContext, "DriversLicenseTypes").Any());
                var form = licence.BindingContext;
                Set(form, "SelectedState", List(form, "StateList").First());
                Set(form, "SelectedDriversLicenseType", List(form, "DriversLicenseTypes").First());
                Set(form, "DriversLicenseNumber", "D1234567");
                Set(form, "ExpirationDate", DateTime.Today.AddYears(2));
                Screens.Screens.Tap(licence, Strings.DriversLicensePopup_Button_Continue);

                // No vehicle in radio range: the fleet list, Truck 12, then no trailer.
                var scan = await screens.WaitForPage<VehicleScanPage>();
                Command(scan.BindingContext, "SkipCommand").Execute(null);
                await screens.WaitForPage<VehicleScanPage>(page => List(page.BindingContext, "FilteredKnownVehicles").Any());
                var truck = List(scan.BindingContext, "FilteredKnownVehicles").Single(v => (string)Get(v, "Primary") == "Truck 12");
                Command(scan.BindingContext, "SelectVehicleCommand").Execute(truck);
                var trailer = await screens.WaitForPage<TrailerEntryView>();
                Screens.Screens.Tap(trailer, Strings.TrailerEntry_Button_Skip);

                var main = await screens.WaitForPage<HOSMainTabbedPage>();
                var tabs = ((IEnumerable)Get(main.BindingContext, "Tabs")).Cast<TabContentView>().Select(tab => tab.Title);
                Assert.Equal(new[] { Strings.StatusTab_Title, Strings.LogsView_Title, Strings.ApprovalsTab_Title, Strings.MoreTab_Title }, tabs);
                Assert.Equal("Truck 12", _services.GetInstance<Mobile.Modules.HoursOfService.Common.Services.IVehicleContextService>().CurrentVehicle?.Name);
            });
        }

        private Screens.Screens OpenScreens()
        {
            var screens = new Screens.Screens(_services, HosScreenServices.MappingProfiles());
            var resources = Application.Current.Resources;
            if (!resources.ContainsKey("HOS_Primary_Color"))
            {
                // 002's App.xaml merges the module's styles and declares these converters.
                resources.MergedDictionaries.Add(new Styles());
                resources.Add("IsGreaterThanZeroConverter", new IsGreaterThanZeroConverter());
                resources.Add("ShowWhenNullOrWhiteSpaceConverter", new ShowWhenNullOrWhiteSpaceConverter());
                resources.Add("AnyTrueConverter", new AnyTrueMultiConverter());
                resources.Add("PrimaryLight", Color.FromHex("#2F76BA"));
            }
            return screens;
        }

        private static object Get(object source, string name) => source.GetType().GetProperty(name).GetValue(source);

        private static void Set(object source, string name, object value) => source.GetType().GetProperty(name).SetValue(source, value);

        private static ICommand Command(object source, string name) => (ICommand)Get(source, name);

        private static object[] List(object source, string name) => ((IEnumerable)Get(source, name))?.Cast<object>().ToArray() ?? new object[0];

        private async Task LoginAsync()
        {
            var attempt = await _services.GetInstance<ILoginService>().TryLoginAsync(new PinLogin());
            Assert.True(attempt.IsLoginSuccessful);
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
