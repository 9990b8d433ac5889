/*
 * Holds recorded messages split into two sequences, MQTT and HTTP. The recorded messages query
 * fills them from rows with IsHttp false and true respectively.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using System.Collections.Generic;
using Xamarin.CommunityToolkit;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels
{
    internal class DomainMqttMessageStats : IMqttMessageStats
    {
        public IEnumerable<IMqttMessage> MqttMessages { get; set; }

        public IEnumerable<IMqttMessage> HttpMessages { get; set; }
    }
}
