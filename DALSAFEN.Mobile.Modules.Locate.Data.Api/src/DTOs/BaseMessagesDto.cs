/*
 * Message bodies for the broker: a base holding nullable location readings and a battery level,
 * with a setting-change variant that adds a name and value and a status variant that adds an event
 * code and battery. Any field that is not assigned stays null.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.DTOs
{
    internal class BaseLocationMessageDto
    {
        public double? Latitude;

        public double? Longitude;

        public double? Accuracy;

        public double? Altitude;

        public double? AltitudeAccuracy;

        public double? Speed;

        public double? Heading;

        public int? BatteryLevel;

        /// <summary>
        /// A null location leaves every field null. BatteryLevel is never set here; only
        /// StatusMessageDto fills it.
        /// </summary>
        public BaseLocationMessageDto(ILocation location)
        {
            if (location != null)
            {
                Latitude = location.Latitude;
                Longitude = location.Longitude;
                Accuracy = location.Accuracy;
                Altitude = location.Altitude;
                // The source's VerticalAccuracy is sent under the name AltitudeAccuracy.
                AltitudeAccuracy = location.VerticalAccuracy;
                Speed = location.Speed;
                Heading = location.Heading;
            }
        }
    }

    internal class SettingChangeMessageDto : BaseLocationMessageDto
    {
        public string Name;

        public string Value;

        public SettingChangeMessageDto(string settingName, string settingValue, ILocation location) : base(location)
        {
            Name = settingName;
            Value = settingValue;
        }
    }

    internal class StatusMessageDto : BaseLocationMessageDto
    {
        public int EventCode;

        /// <summary>
        /// The status itself is passed to the base as the location, so its position readings fill
        /// the inherited fields.
        /// </summary>
        public StatusMessageDto(IDeviceStatus source) : base(source)
        {
            // The cast to int? yields null only when source is null. In that case the code falls
            // back to the integer value of MovingState.ACQUIRING; otherwise the code is the
            // integer value of the status's Moving state.
            EventCode = (int?)source?.Moving ?? (int)MovingState.ACQUIRING;

            // Like the line above, a null source is allowed; BatteryLevel then stays null.
            BatteryLevel = source?.BatteryPercent;
        }
    }
}
