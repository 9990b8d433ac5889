using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.App.States;
using DALSAFEN.Mobile.Modules.Safety.App.Views;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Mobile.Modules.Safety.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace DALSAFEN.Tests.Screens
{
    /// <summary>
    /// The safety module's score screen on the headless platform against the stub server, which
    /// computes score cards from the seeded trips and events (stubs/Server/Seed/safety.json).
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class SafetyScreenTests : IDisposable
    {
        private readonly PhoneContainer _services;

        public SafetyScreenTests(StubServerFixture server)
        {
            _services = new PhoneContainer(server.Instance, new[] { "dalsafen.inthefield.db3", "dalsafen.inspect.db3" }, PhoneContainer.InTheField(
                Mobile.Modules.Safety.Business.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Safety.Data.Api.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Safety.Data.AppProperties.PackageDependencies.RegisterDependencies,
                PhoneContainer.MapperOf(typeof(Mobile.Modules.Inspect.Data.Sqlite.MappingProfile).Assembly)));
        }

        public void Dispose()
        {
            _services.Dispose();
            var properties = Application.Current.Properties;
            foreach (var key in properties.Keys.Where(k => k.StartsWith("DALSAFEN.Mobile.Modules.Safety.")).ToList())
                properties.Remove(key);
        }

        [Fact]
        public async Task ScoreScreen_ShowsThisWeeksScore_AndThisMonthsWhenSwitched()
        {
            var attempt = await _services.GetInstance<ILoginService>().TryLoginAsync(new PinLogin());
            Assert.True(attempt.IsLoginSuccessful);
            var scoreCards = _services.GetInstance<IScoreCardService>();
            var week = await scoreCards.GetScoreCardAsync(DateRange.ThisWeek);
            var month = await scoreCards.GetScoreCardAsync(DateRange.ThisMonth);

            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = new Screens(_services);
                await screens.StateMachine.TransitionToAsync<SafetyScoreState>();
                var page = await screens.WaitForPage<SafetyScoreView>(p => !Loading(p));

                Choose(page, "This Current Week's Score");
                await screens.WaitForPage<SafetyScoreView>(p => !Loading(p) && Shows(p, week));
                Choose(page, "This Current Month's Score");
                await screens.WaitForPage<SafetyScoreView>(p => !Loading(p) && Shows(p, month));
            });
        }

        private static bool Loading(SafetyScoreView page) => Screens.Elements(page).OfType<ActivityIndicator>().Single().IsRunning;

        private static void Choose(SafetyScoreView page, string timeFrame) =>
            Screens.Elements(page).OfType<Picker>().Single().SelectedItem = timeFrame;

        /// <summary>The score, miles and rank of the card, or the no-data message when the range has no card yet.</summary>
        private static bool Shows(SafetyScoreView page, IScoreCard card)
        {
            var texts = Screens.Elements(page).OfType<Label>().Where(Visible).Select(l => l.FormattedText?.ToString() ?? l.Text).ToList();
            if (card?.OperatorScore == null)
                return texts.Contains("Score card update unavailable");
            return texts.Contains(card.OperatorScore.ToString())
                   && texts.Contains(card.MilesDriven?.ToString("N0"))
                   && texts.Contains($"{card.OperatorRank} out of {card.TotalOperatorCount}");
        }

        private static bool Visible(Element element) =>
            element == null || element is Page || (element is VisualElement v && v.IsVisible && Visible(element.Parent));

        private sealed class PinLogin : ILoginServiceRequest
        {
            public string DeviceId => "test-phone";
            public int MobileGroupId => 101;
            public string OperatorPIN => "1234";
            public bool ShouldEndCurrentSession => true;
        }
    }
}
