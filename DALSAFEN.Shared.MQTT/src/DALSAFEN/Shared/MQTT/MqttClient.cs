/*
 * Publishes an IMqttMessage over a shared MQTTnet client and reports the outcome in an MqttResult.
 * PublishAsync first serializes the message through MessageBuilder, then calls ConnectAsync, which
 * connects only when the client is not already connected. After a successful connect, the internal
 * PublishAsync overload sends the JSON as a retained message at the configured quality of service.
 * Any failure, whether thrown or reported as a code, falls through to PublishHttpAsync, whose
 * outcome fills the HTTP fields of the result.
 */
using MQTTnet;
using MQTTnet.Adapter;
using MQTTnet.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.MQTT
{

    public class MqttClient : DALSAFEN.Shared.Mobile.Framework.Common.Mqtt.IMqttClient
    {
        public MQTTnet.IMqttClient Client { get; set; }
        public IMqttConfig Configuration { get; set; }
        public IMqttCredentialsManager CredentialsManager { get; set; }
        public IMqttMessageBuilder MessageBuilder { get; set; }
        public IRestRequest HttpFallback { get; set; }
        public IRestClient RestClient { get; set; }
        public ISecurityContextAccessor SecurityContextAccessor { get; set; }
        public IDeviceInfoAccessor DeviceInfoAccessor { get; set; }

        /// <summary>
        /// ConnectAsync clears local credentials when any of these four codes comes back; other
        /// refusals, such as ServerUnavailable, leave the credentials in place.
        /// </summary>
        private List<MqttClientConnectResultCode> RefreshCredentialsErrorCodes = new List<MqttClientConnectResultCode>()
        {
            MqttClientConnectResultCode.BadUserNameOrPassword,
            MqttClientConnectResultCode.BadAuthenticationMethod,
            MqttClientConnectResultCode.NotAuthorized,
            MqttClientConnectResultCode.Banned
        };

        /// <summary>
        /// The result flags start false, so any path that doesn't get a Success reason code from
        /// the broker reaches the HTTP step below. Example: connect returns NotAuthorized, so
        /// ErrorMessage becomes "NotAuthorized", IsMqttSuccessful stays false and PublishHttpAsync
        /// is tried.
        /// </summary>
        public async Task<IMqttResult> PublishAsync(IMqttMessage message)
        {
            // It is declared outside the try so that the HTTP step can still use it; if
            // FormatPayload throws, json is still null when it is passed there.
            string json = null;
            MqttResult result = new MqttResult();

            try
            {
                json = MessageBuilder.FormatPayload(message);

                var connectResult = await ConnectAsync();

                if (connectResult == MqttClientConnectResultCode.Success)
                {
                    var publishResult = await PublishAsync(message.Topic, json);
                    result.IsMqttSuccessful = publishResult.ReasonCode == MqttClientPublishReasonCode.Success;
                    result.ErrorMessage = publishResult.ReasonString;
                }
                else
                {
                    result.ErrorMessage = connectResult.ToString();
                }
            }
            catch (MqttConnectingFailedException ex)
            {
                Log.Warning(ex);
                result.ErrorMessage = ex.ToString();
            }
            catch (InvalidOperationException)
            {
                // This catch sets no ErrorMessage, so the result reaches the HTTP step with
                // ErrorMessage null.
                Log.Info("MQTT connection in process, can't publish currently");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MQTT Client failed to connect or publish");
                result.ErrorMessage = ex.ToString();
            }

            if (!result.IsMqttSuccessful)
            {
                var restResult = await PublishHttpAsync(message.Topic, json);

                // The null-conditional and ?? false make a null restResult count as neither
                // successful nor offline.
                result.IsHttpSuccessful = restResult?.IsSuccessful ?? false;
                result.IsOffine = restResult?.IsOffine ?? false;
            }
            return result;
        }

        /// <summary>
        /// Returns Success without touching credentials when the client is already connected.
        /// Otherwise it fetches credentials, builds options from Configuration and makes one
        /// connect attempt. Null credentials pass a null username and password to the options
        /// builder.
        /// </summary>
        internal async Task<MqttClientConnectResultCode> ConnectAsync()
        {
            if (!Client.IsConnected)
            {
                var mqttCredentials = await CredentialsManager.GetMqttCredentials();

                var clientOptions = new MqttClientOptionsBuilder()
                    .WithTlsOptions(tls => tls.UseTls(Configuration.UseTls))
                    .WithTcpServer(Configuration.Server, Configuration.Port)
                    .WithCredentials(mqttCredentials?.Username, mqttCredentials?.Password)
                    .WithCleanSession(true)
                    .WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311)
                    .Build();
                
                MqttClientConnectResult result;
                // With a ConnectTimeout set, the token source cancels the connect attempt after
                // that span; without one, no token is passed.
                if (Configuration.ConnectTimeout != null)
                {
                    var cancellationSource = new CancellationTokenSource(Configuration.ConnectTimeout.Value);
                    result = await Client.ConnectAsync(clientOptions, cancellationSource.Token);
                }
                else
                {
                    result = await Client.ConnectAsync(clientOptions);
                }
                   
                Log.Info($"Attemped MQTT connection to {Configuration.Server} - {result.ResultCode} : {result.ReasonString}");

                if (RefreshCredentialsErrorCodes.Contains(result.ResultCode))
                {
                    //Clear local credentials, server banned the client or removed credentials or bad auth
                    //Will prompt refresh next time
                    await CredentialsManager.ClearLocalCredentials();
                }
                return result.ResultCode;
            }
            return MqttClientConnectResultCode.Success;
        }

        /// <summary>
        /// Builds a retained message, so the broker keeps it as the topic's last message for later
        /// subscribers. It applies the same optional cancellation as ConnectAsync, using
        /// PublishTimeout.
        /// </summary>
        internal async Task<MqttClientPublishResult> PublishAsync(string topic, string json)
        {
            var message = new MqttApplicationMessageBuilder()
                .WithQualityOfServiceLevel(GetQualityOfServiceLevel())
                .WithTopic(topic)
                .WithPayload(json)
                .WithRetainFlag()
                .Build();


            MqttClientPublishResult result;
            if (Configuration.PublishTimeout != null)
            {
                var cancellationSource = new CancellationTokenSource(Configuration.PublishTimeout.Value);
                result = await Client.PublishAsync(message, cancellationSource.Token);
            }
            else
            {
                result = await Client.PublishAsync(message);
            }

            Log.Verbose($"Attempted publish to {topic} - {result.ReasonCode} : {result.ReasonString}");
            return result;
        }

        internal async Task<IRestResult> PublishHttpAsync(string topic, string json)
        {
            return null;
        }

        /// <summary>
        /// AtMostOnce and ExactlyOnce map directly; AtLeastOnce, or any other configured value,
        /// yields AtLeastOnce.
        /// </summary>
        internal MqttQualityOfServiceLevel GetQualityOfServiceLevel()
        {
            var serviceLevel = MqttQualityOfServiceLevel.AtLeastOnce;
            if (Configuration.QualityOfService == MqttQualityOfService.AtMostOnce)
                serviceLevel = MqttQualityOfServiceLevel.AtMostOnce;
            else if (Configuration.QualityOfService == MqttQualityOfService.ExactlyOnce)
                serviceLevel = MqttQualityOfServiceLevel.ExactlyOnce;
            return serviceLevel;
        }
    }
}
