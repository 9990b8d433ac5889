using System;
using System.Net;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.MQTT;
using DALSAFEN.Tests.Support;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    public class MqttPublishTests : IAsyncLifetime
    {
        private class CredentialsFromServer : IOnlineQueryHandler<IMqttCredentialsQuery, IMqttCredentials>
        {
            public Task<IOnlineResult<IMqttCredentials>> HandleAsync(IMqttCredentialsQuery query) =>
                Task.FromResult(OnlineResult<IMqttCredentials>.Success(new MqttCredentials { Username = "device", Password = "secret" }));
        }

        private readonly int _port = LocalHttpServer.FreePort();
        private readonly TaskCompletionSource<MqttApplicationMessage> _received = new TaskCompletionSource<MqttApplicationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        private MqttServer _broker;

        public async Task InitializeAsync()
        {
            HeadlessForms.Init();
            var factory = new MqttServerFactory();
            _broker = factory.CreateMqttServer(factory.CreateServerOptionsBuilder()
                .WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(_port).Build());
            _broker.ValidatingConnectionAsync += e =>
            {
                if (e.UserName != "device" || e.Password != "secret")
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            _broker.InterceptingPublishAsync += e =>
            {
                _received.TrySetResult(e.ApplicationMessage);
                return Task.CompletedTask;
            };
            await _broker.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await _broker.StopAsync();
            _broker.Dispose();
        }

        [Fact]
        public async Task PublishesTheMessageWithItsHeaderToTheBroker()
        {
            var device = new TestDeviceInfoAccessor();
            var builder = new MqttMessageBuilder(device, new TestAppInfoService());
            var credentials = new MqttCredentialsManager(new XamarinEssentialsSecureStorage(), new CredentialsFromServer());
            await credentials.ClearLocalCredentials();
            var client = new DALSAFEN.Shared.MQTT.MqttClientFactory(new RestClientFactory(null), builder, null, device, credentials)
                .GetClient(new MqttConfig { Server = "127.0.0.1", Port = _port, QualityOfService = MqttQualityOfService.AtLeastOnce, ConnectTimeout = TimeSpan.FromSeconds(10) }, null);

            var result = await client.PublishAsync(await builder.BuildMessage("fleet/device/status", new { Speed = 42 }));

            Assert.True(result.IsMqttSuccessful, result.ErrorMessage);
            var message = await _received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("fleet/device/status", message.Topic);
            Assert.True(message.Retain);
            var payload = JObject.Parse(message.ConvertPayloadToString());
            Assert.Equal("test-device", (string)payload["Header"]["DeviceID"]);
            Assert.Equal("1.0.0 (1)", (string)payload["Header"]["AppVersion"]);
            Assert.Equal(42, (int)payload["Data"]["Speed"]);
        }
    }
}
