/*
 * Supplies MQTT connection settings for the environment the app is currently pointed at. Four
 * remote configs are fixed in a dictionary. The Local entry is added in the constructor because
 * its port depends on the environment manager. ActiveMqttConfiguration looks up the current
 * environment on every read, so an environment switch takes effect on the next read. An
 * environment with no entry makes the lookup throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
    internal class MqttConfigProvider : IMqttConfigProvider
    {
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        /// <summary>
        /// Local is deliberately absent here, because the field initializer cannot reach the
        /// constructor argument that LocalMqttConfig needs.
        /// </summary>
        private readonly Dictionary<DalsafenEnvironment, BaseMqttConfig> _mappings = new Dictionary<DalsafenEnvironment, BaseMqttConfig>
        {
            { DalsafenEnvironment.Development, new DevMqttConfig() },
            { DalsafenEnvironment.QA, new QAMqttConfig() },
            { DalsafenEnvironment.Staging, new StagingMqttConfig() },
            { DalsafenEnvironment.Production, new ProdMqttConfig() }
        };

        public MqttConfigProvider(IDalsafenEnvironmentManager dalsafenEnvironmentManager)
        {
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _mappings[DalsafenEnvironment.Local] = new LocalMqttConfig(dalsafenEnvironmentManager);
        }
        
        /// <summary>
        /// This is not cached, so each access reflects the environment manager's current value.
        /// </summary>
        public IMqttConfig ActiveMqttConfiguration => _mappings[_dalsafenEnvironmentManager.CurrentEnvironment];
        
        /// <summary>
        /// Every remote environment uses TLS on port 8883 with 30-second timeouts and at-least-once
        /// delivery, so subscribers may receive the same message more than once.
        /// </summary>
        public abstract class BaseMqttConfig : IMqttConfig
        {
            /// <summary>
            /// Remote subclasses only supply a host name, and everything else is inherited.
            /// </summary>
            public abstract string Server { get; }
            public virtual int Port => 8883;
            public virtual bool UseTls => true;
            public TimeSpan? ConnectTimeout => TimeSpan.FromSeconds(30);
            public TimeSpan? PublishTimeout => TimeSpan.FromSeconds(30);
            public MqttQualityOfService QualityOfService => MqttQualityOfService.AtLeastOnce;
        }

        public class DevMqttConfig : BaseMqttConfig
        {
            public override string Server => "mqtt.dev.fleetplatform.example";
        }

        public class QAMqttConfig : BaseMqttConfig
        {
            public override string Server => "mqtt.qa.fleetplatform.example";
        }

        public class StagingMqttConfig : BaseMqttConfig
        {
            public override string Server => "mqtt.qa.fleetplatform.example";
        }

        public class ProdMqttConfig : BaseMqttConfig
        {
            public override string Server => "mqtt.fleetplatform.example";
        }

        /// <summary>
        /// The broker beside the local server: plain MQTT on port 18830 + API instance.
        /// </summary>
        public class LocalMqttConfig : BaseMqttConfig
        {
            private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

            public LocalMqttConfig(IDalsafenEnvironmentManager dalsafenEnvironmentManager)
            {
                _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            }

            public override string Server => "localhost";
            /// <summary>
            /// The port is computed on each read, so ApiInstance 0 gives 18830 and ApiInstance 3
            /// gives 18833. Several local API instances can therefore each reach their own broker.
            /// </summary>
            public override int Port => 18830 + _dalsafenEnvironmentManager.ApiInstance;
            public override bool UseTls => false;
        }
    }
}
