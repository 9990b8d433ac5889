using System;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Models
{
    /// <summary>
    /// The push token last registered with the server for a device, kept in the app properties so
    /// the same registration is not sent twice.
    /// </summary>
    internal class PushRegistryInfo
    {
        public string DeviceId { get; set; }

        public string PushToken { get; set; }

        public DateTimeOffset RegisteredOn { get; set; }
    }
}
