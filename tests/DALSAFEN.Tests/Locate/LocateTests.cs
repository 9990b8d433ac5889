using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Locate
{
    /// <summary>
    /// Locate through its own services as LocateModule and LocateDataSync call them, on a phone
    /// signed in as operator 501 (locate scope; stubs/Server/Seed/inthefield.json), against the stub
    /// server and its MQTT broker.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class LocateTests : IDisposable
    {
        private readonly StubServerFixture _server;
        private readonly PhoneServices _phone;

        public LocateTests(StubServerFixture server)
        {
            _server = server;
            _phone = new PhoneServices(server.Instance);
        }

        public void Dispose() => _phone.Dispose();

        [Fact]
        public async Task TwoPositionsFromTheDevice_BecomeDeviceStatusMessagesOnTheBroker()
        {
            await LoginAsync();
            var queue = _phone.GetInstance<IDeviceStatusQueueService>();
            var recording = _phone.GetInstance<IDeviceStatusRecordingService>();
            var start = DateTimeOffset.Now.AddMinutes(-2);

            recording.Start();
            try
            {
                _phone.Gps.Fix(45.5000, -73.5000, 40, start);
                _phone.Gps.Fix(45.5100, -73.5000, 40, start.AddMinutes(1));
                await WaitUntilAsync(async () => (await queue.GetQueuedStatusList()).Count() == 2);
                await queue.UploadAsync();
            }
            finally
            {
                recording.Stop();
            }

            // The broker keeps a message once it has taken it in, which may be just after the upload returns.
            await WaitUntilAsync(() => Task.FromResult(Published("raw/device-status/v1/in-the-field/android").Count >= 2));
            var messages = Published("raw/device-status/v1/in-the-field/android");
            Assert.Equal(new[] { 45.5, 45.51 }, messages.Select(m => (double)m["Data"]["Latitude"]));
            Assert.All(messages, m => Assert.Equal((int)MovingState.Moving, (int)m["Data"]["EventCode"]));
            Assert.All(messages, m => Assert.Equal(80, (int)m["Data"]["BatteryLevel"]));
            Assert.Empty(await queue.GetQueuedStatusList());
        }

        [Fact]
        public async Task HealthCheckAndLocationSettingChanges_ArePublished_OncePerChange()
        {
            await LoginAsync();
            var health = _phone.GetInstance<IHealthCheckService>();
            var settings = _phone.GetInstance<ILocationServiceStatusQueueService>();
            var fixTime = DateTimeOffset.Now.AddMinutes(-1);
            _phone.Gps.Fix(45.5, -73.5, 0, fixTime);

            await health.UploadAsync();
            await health.UploadAsync();
            await settings.EnqueueLocationServiceStatusForUpload(locationServiceIsAvailable: false, hasFullLocationPermissions: true);
            await settings.EnqueueLocationServiceStatusForUpload(locationServiceIsAvailable: true, hasFullLocationPermissions: true);
            await settings.EnqueueLocationServiceStatusForUpload(locationServiceIsAvailable: true, hasFullLocationPermissions: true);
            await settings.UploadAsync();

            var stored = await _phone.GetInstance<ILocalQueryHandler<IGetHealthCheck, IHealthCheck>>().HandleAsync(new HealthCheckQuery());
            Assert.Equal(fixTime, stored.LastLocationTimestamp);
            var healthCheck = Assert.Single(Published("raw/health-check/v1/in-the-field/android"));
            Assert.Equal(45.5, (double)healthCheck["Data"]["Latitude"]);
            Assert.Equal(80, (int)healthCheck["Data"]["BatteryLevel"]);
            var changes = Published("raw/settings-change/v1/in-the-field/android");
            Assert.Equal(new[] { "Full Location Permission Given=True", "Location Service Enabled=True" },
                changes.Select(m => $"{m["Data"]["Name"]}={m["Data"]["Value"]}"));
        }

        [Fact]
        public async Task DeliveryStatistics_OfThePublishedMessages_ReachTheServer_AndAreThenDropped()
        {
            await LoginAsync();
            _phone.Gps.Fix(45.5, -73.5, 0, DateTimeOffset.Now.AddMinutes(-1));
            await _phone.GetInstance<IHealthCheckService>().UploadAsync();
            var stats = _phone.GetInstance<IMqttMessageStatsService>();
            var recorded = Assert.Single((await stats.GetRecordedMessages()).MqttMessages);

            await _phone.GetInstance<IMqttMessageStatsSyncService>().UploadAsync();

            var summary = _server.Store.Find("mqttStats", m => (string)m["DeviceId"] == _phone.DeviceId);
            Assert.Equal(new[] { recorded.MessageID }, summary["MqttMessages"].Values<string>());
            Assert.Empty((await stats.GetRecordedMessages()).MqttMessages);
        }

        [Fact]
        public async Task ThePushToken_IsRegisteredForTheDevice_Once()
        {
            await LoginAsync();
            var push = _phone.GetInstance<IRegisterPushNotificationTokenService>();

            Assert.True(await push.RegisterPushNotificationToken());
            var registration = _server.Store.Find("pushRegistrations", r => (string)r["DeviceId"] == _phone.DeviceId);
            _server.Store.Remove("pushRegistrations", r => (string)r["DeviceId"] == _phone.DeviceId);
            Assert.True(await push.RegisterPushNotificationToken());

            Assert.Equal("push-token", (string)registration["Token"]);
            Assert.Null(_server.Store.Find("pushRegistrations", r => (string)r["DeviceId"] == _phone.DeviceId));
        }

        [Fact]
        public async Task TheBlockingQueue_OnAFreshDatabase_QueuesTheStatusForUpload()
        {
            var timestamp = DateTimeOffset.Now.AddMinutes(-1);

            _phone.GetInstance<ISynchronousDeviceStatusService>().EnqueueStatusForUpload(45.5, -73.5, timestamp, null, null, null, null, null, null);

            var queued = Assert.Single(await _phone.GetInstance<IDeviceStatusQueueService>().GetQueuedStatusList());
            Assert.Equal(timestamp, queued.Timestamp);
            Assert.Equal(MovingState.Unknown, queued.Moving);
        }

        private async Task LoginAsync()
        {
            var attempt = await _phone.GetInstance<ILoginService>().TryLoginAsync(new PinLogin(101, "1234", endCurrentSession: true));
            Assert.True(attempt.IsLoginSuccessful);
        }

        /// <summary>The payloads this phone published on the topic, in the order the broker received them.</summary>
        private List<JToken> Published(string topic)
            => _server.Store.Where("mqttMessages", m => (string)m["Topic"] == topic && (string)m["Payload"]["Header"]["DeviceID"] == _phone.DeviceId)
                .Select(m => m["Payload"]).ToList();

        private static async Task WaitUntilAsync(Func<Task<bool>> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                await Task.Delay(50);
            }
        }

        private sealed class HealthCheckQuery : IGetHealthCheck
        {
        }
    }
}
