/*
 * Converts DateTimeOffset values with a zero offset to the device's local time for display. Every
 * other value passes through unchanged, and each path is logged at verbose level.
 */
using System;
using System.Globalization;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    public class LocalTimeZoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTimeOffset offset)
            {
                // Only a zero offset is treated as UTC that needs converting. For example, 12:00
                // +00:00 becomes 14:00 +02:00 on a device two hours ahead, while 12:00 +05:00 is
                // kept as is.
                if (offset.Offset.TotalSeconds == 0)
                {
                    var converted = offset.ToLocalTime();
                    Log.Verbose($"LocalTimeZoneConverter - Converting {value} to {converted}");
                    return converted;
                }

                Log.Verbose($"LocalTimeZoneConverter - {value} already has a timezone offset");
            }
            else 
            {
                Log.Verbose($"LocalTimeZoneConverter - {value} is not a DateTimeOffset");

            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
