using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Mobile.Modules.Safety.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Locate;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Safety
{
    /// <summary>
    /// The operator's safety score card through the safety module's score-card service, as
    /// SafetyModule and SafetyScoreState call it, against the stub server. Each test signs in as a new
    /// operator with the safety module, alone in a new mobile group, and the service's clock is set to
    /// the latest Wednesday 00:00, so "this week" is the Sunday to Tuesday before it.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class ScoreCardTests : IDisposable
    {
        private static readonly DateTime Wednesday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek - (int)DayOfWeek.Wednesday + 7) % 7));
        private static readonly DateTime Sunday = Wednesday.AddDays(-3);

        private readonly StubServerFixture _server;
        private readonly PhoneServices _phone;

        public ScoreCardTests(StubServerFixture server)
        {
            _server = server;
            _phone = new PhoneServices(server.Instance);
        }

        public void Dispose() => _phone.Dispose();

        [Fact]
        public async Task ThisWeeksScoreCard_IsComputedFromTheServersEvents_AndCached()
        {
            var operatorId = await LoginAsNewOperatorAsync();
            Trip(operatorId, Sunday.AddHours(8), 100);
            Trip(operatorId, Sunday.AddDays(1).AddHours(8), 200);
            Event(operatorId, Sunday.AddDays(-1).AddHours(10), "Speeding");
            Event(operatorId, Sunday.AddHours(10), "Speeding");
            Event(operatorId, Sunday.AddDays(1).AddHours(9), "Hard Braking");
            Event(operatorId, Sunday.AddDays(1).AddHours(15), "Hard Braking");

            var card = await Service().GetScoreCardAsync(DateRange.ThisWeek);
            var infractions = await Service().GetSafetyScoreEventsAsync(DateRange.ThisWeek);
            _server.Store.Remove("safetyEvents", e => (int)e["OperatorId"] == operatorId);
            var cached = await Service().GetScoreCardAsync(DateRange.ThisWeek);

            Assert.Equal(90, card.OperatorScore);
            Assert.Equal(1, card.OperatorRank);
            Assert.Equal(1, card.TotalOperatorCount);
            Assert.Equal(300, card.MilesDriven);
            Assert.Equal(new[] { "Hard Braking=2", "Speeding=1" }, infractions.Select(i => $"{i.DisplayName}={i.Count}"));
            Assert.Equal(90, cached.OperatorScore);
        }

        [Fact]
        public async Task APeriodWithoutDrivingOrEvents_HasACardWithoutScoreOrInfractions()
        {
            var operatorId = await LoginAsNewOperatorAsync();
            Trip(operatorId, Sunday.AddHours(8), 100);

            var card = await Service().GetScoreCardAsync(DateRange.Yesterday);
            var infractions = await Service().GetSafetyScoreEventsAsync(DateRange.Yesterday);

            Assert.NotNull(card);
            Assert.Null(card.OperatorScore);
            Assert.Null(card.OperatorRank);
            Assert.Equal(0, card.MilesDriven);
            Assert.Empty(infractions);
        }

        [Fact]
        public async Task AnOperatorWithoutTheSafetyModule_HasNoScoreCard()
        {
            var operatorId = await LoginAsNewOperatorAsync("hos:module");
            Trip(operatorId, Sunday.AddHours(8), 100);

            Assert.False(await Service().CheckIfScoreCardExists());
        }

        [Fact]
        public async Task AnotherOperatorsCard_KeepsTheFirstOperatorsCachedCard()
        {
            var first = await LoginAsNewOperatorAsync();
            Trip(first, Sunday.AddHours(8), 100);
            Event(first, Sunday.AddHours(10), "Speeding");
            Event(first, Sunday.AddHours(11), "Hard Braking");
            var card = await Service().GetScoreCardAsync(DateRange.ThisWeek);
            await LoginAsNewOperatorAsync();
            await Service().GetScoreCardAsync(DateRange.ThisWeek);
            _server.Store.Remove("safetyEvents", e => (int)e["OperatorId"] == first);

            var groupId = (int)_server.Store.Find("operators", o => (int)o["Id"] == first)["MobileGroupId"];
            Assert.True((await _phone.GetInstance<ILoginService>().TryLoginAsync(new PinLogin(groupId, "1234", endCurrentSession: true))).IsLoginSuccessful);
            var cached = await Service().GetScoreCardAsync(DateRange.ThisWeek);

            Assert.Equal(card.OperatorScore, cached.OperatorScore);
        }

        /// <summary>A new score-card service (the app resolves one per use) on the fixed clock.</summary>
        private IScoreCardService Service()
        {
            var service = _phone.GetInstance<IScoreCardService>();
            service.GetType().GetProperty("GetNow").SetValue(service, (Func<DateTimeOffset>)(() => new DateTimeOffset(Wednesday)));
            return service;
        }

        private async Task<int> LoginAsNewOperatorAsync(string scope = "safety:module")
        {
            var store = _server.Store;
            var groupId = store.NextId();
            var operatorId = store.NextId();
            store.Add("mobileGroups", new JObject { ["Id"] = groupId, ["Name"] = "Safety group " + groupId, ["PIN"] = "g" + groupId });
            store.Add("operators", new JObject
            {
                ["Id"] = operatorId, ["MobileGroupId"] = groupId, ["PIN"] = "1234", ["Name"] = "Casey Safe", ["ImageUrl"] = "",
                ["Scopes"] = new JArray(scope)
            });
            var attempt = await _phone.GetInstance<ILoginService>().TryLoginAsync(new PinLogin(groupId, "1234", endCurrentSession: true));
            Assert.True(attempt.IsLoginSuccessful);
            return operatorId;
        }

        private void Trip(int operatorId, DateTime date, double miles)
            => _server.Store.Add("safetyTrips", new JObject { ["OperatorId"] = operatorId, ["Date"] = date, ["Miles"] = miles });

        private void Event(int operatorId, DateTime occurredOn, string eventType)
            => _server.Store.Add("safetyEvents", new JObject { ["OperatorId"] = operatorId, ["OccurredOn"] = occurredOn, ["EventType"] = eventType });
    }
}
