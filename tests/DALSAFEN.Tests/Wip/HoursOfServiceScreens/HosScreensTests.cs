using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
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
                FillLicence(licence);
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

        [Fact]
        public async Task StatusTab_AfterTheStatusBecomesDriving_ShowsTheRemainingDrivingTimeFalling()
        {
            await LoginAsync();
            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = OpenScreens();
                var main = await OpenMainTabsAsync(screens);
                var statusTab = Tab<StatusTabView>(main);
                var status = statusTab.BindingContext;
                Set(status, "RefreshInterval", TimeSpan.FromMilliseconds(200));
                ((IViewModel)status).OnAppearing();

                Assert.True(_services.GetInstance<IDutyStatusMonitoringService>().TrySetOperatorStatus(HosOperatorDutyStatus.Driving));

                var driving = Screens.Screens.Elements(statusTab).OfType<RemainingTimeIndicatorView>().First();
                await WaitUntil(() => (string)Get(status, "CurrentDutyStatusText") == Strings.StatusView_Status_Driving && driving.Timer != null);
                var first = driving.Timer.RemainingTime;
                await WaitUntil(() => driving.Timer.RemainingTime < first);
                Assert.Contains(Strings.StatusView_Status_Driving, Screens.Screens.Texts(statusTab));
                Assert.True(driving.Timer.RemainingTime < TimeSpan.FromHours(11));
            });
        }

        [Fact]
        public async Task InspectionMode_FromTheStatusTab_ShowsTheLastEightDays()
        {
            await LoginAsync();
            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = OpenScreens();
                var main = await OpenMainTabsAsync(screens);

                Command(Tab<StatusTabView>(main).BindingContext, "ViewInspectionModeCommand").Execute(null);

                var inspection = await screens.WaitForPage<InspectionModePage>(page => Days(page).Length > 0);
                Assert.Equal(Enumerable.Range(0, 8).Select(day => DateTime.Today.AddDays(day - 7)).ToArray(), Days(inspection).Select(day => day.Date).ToArray());
            });
        }

        [Fact]
        public async Task CoDriver_AddedByPin_GetsATab_AndRemovingTakesItAway()
        {
            await LoginAsync();
            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = OpenScreens();
                var main = await OpenMainTabsAsync(screens);

                Command(Tab<StatusTabView>(main).BindingContext, "AddCoDriverCommand").Execute(null);
                var login = await screens.WaitForPage<SecondaryLoginPage>();
                Set(login.BindingContext, "Pin", "5678");
                Command(login.BindingContext, "PinLoginCommand").Execute(null);
                var licence = await screens.WaitForPage<DriversLicensePage>(page => List(page.BindingContext, "StateList").Any() && List(page.BindingContext, "DriversLicenseTypes").Any());
                FillLicence(licence);
                Screens.Screens.Tap(licence, Strings.DriversLicensePopup_Button_Continue);

                await screens.WaitForPage<HOSMainTabbedPage>();
                await WaitUntil(() => Tabs(main).OfType<CoDriverTabView>().Any());
                var coDriverTab = Tabs(main).OfType<CoDriverTabView>().Single();
                Assert.Equal("Sam Inspector", _services.GetInstance<IDriverContextService>().CurrentCoDriver?.Name);

                Command(coDriverTab.BindingContext, "RemoveCoDriverCommand").Execute(null);

                await WaitUntil(() => !Tabs(main).OfType<CoDriverTabView>().Any());
                Assert.Null(_services.GetInstance<IDriverContextService>().CurrentCoDriver);
                Assert.Contains(Strings.CoDriverTab_RemovePopup_Title, screens.Alerts);
            });
        }

        /// <summary>With the carrier chosen, the module opens on its main tabs.</summary>
        private async Task<HOSMainTabbedPage> OpenMainTabsAsync(Screens.Screens screens)
        {
            await screens.GetInstance<HoursOfServiceModule>().Init(screens);
            var carriers = await _services.GetInstance<IMotorCarrierListService>().GetAvailableMotorCarriersAsync(true);
            await _services.GetInstance<IDriverContextService>().SetCurrentMotorCarrierAsync(carriers.First());
            await screens.StateMachine.TransitionToModuleAsync<HoursOfServiceModule>();
            return await screens.WaitForPage<HOSMainTabbedPage>();
        }

        private static TabContentView[] Tabs(HOSMainTabbedPage main) => ((IEnumerable)Get(main.BindingContext, "Tabs")).Cast<TabContentView>().ToArray();

        private static TTab Tab<TTab>(HOSMainTabbedPage main) where TTab : TabContentView => Tabs(main).OfType<TTab>().Single();

        private static DailyShiftTimeRecord[] Days(InspectionModePage page) =>
            ((IEnumerable<DailyShiftTimeRecord>)Get(page.BindingContext, "OnDutyTimes"))?.Where(day => !day.IsCycleTotal).ToArray() ?? new DailyShiftTimeRecord[0];

        private static void FillLicence(DriversLicensePage licence)
        {
            var form = licence.BindingContext;
            Set(form, "SelectedState", List(form, "StateList").First());
            Set(form, "SelectedDriversLicenseType", List(form, "DriversLicenseTypes").First());
            Set(form, "DriversLicenseNumber", "D1234567");
            Set(form, "ExpirationDate", DateTime.Today.AddYears(2));
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "Timed out");
                await Task.Delay(50);
            }
        }

        private Screens.Screens OpenScreens()
        {
            var screens = new Screens.Screens(_services, HosScreenServices.MappingProfiles());
            _services.StateMachine = screens.StateMachine;
            // The phone's platform tells the page on screen that it appears, and so every page pushed after it.
            ((IPageController)screens.Navigation).SendAppearing();
            screens.Navigation.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                    ((IPageController)screens.Navigation.CurrentPage)?.SendAppearing();
            };
            var resources = Application.Current.Resources;
            if (!resources.TryGetValue("HOS_Primary_Color", out _))
            {
                // 002's App.xaml merges the module's styles and declares these converters.
                resources.MergedDictionaries.Add(new Styles());
                resources["IsGreaterThanZeroConverter"] = new IsGreaterThanZeroConverter();
                resources["ShowWhenNullOrWhiteSpaceConverter"] = new ShowWhenNullOrWhiteSpaceConverter();
                resources["AnyTrueConverter"] = new AnyTrueMultiConverter();
                resources["PrimaryLight"] = Color.FromHex("#2F76BA");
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
