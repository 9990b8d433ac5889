/*
 * Renders a DateTimeOffset or DateTime in the time zone of the current HOS rule set. It falls back
 * to the device's local zone when there is no rules service or rule set. RulesService is static
 * and shared by every instance, so it must be assigned before bindings are evaluated; otherwise an
 * error is logged on each conversion.
 */
using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    public class RuleSetTimeZoneConverter : IValueConverter
    {
        public static IHosRulesService RulesService { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (RulesService is null)
                Log.Error("RuleSetTimeZoneConverter.RulesService is NULL - should be set by HOS module");

            // Either a null service or a null rule set falls through to TimeZoneInfo.Local.
            var timezone = RulesService?.GetCurrentRuleSet()?.TimeZoneInfo ?? TimeZoneInfo.Local;

            DateTimeOffset? time = null;

            // Default values count as no time, so an unset timestamp yields null instead of a
            // year-0001 date.
            if (value is DateTimeOffset offset && offset != default(DateTimeOffset))
            {
                time = TimeZoneInfo.ConvertTime(offset, timezone);
            }
            else if (value is DateTime dt && dt != default(DateTime))
            {
                time = (DateTimeOffset) TimeZoneInfo.ConvertTime(dt, timezone);
            }

            // A string ConverterParameter is used as the format. For example, "HH:mm" gives
            // "14:05", while no parameter uses the default ToString. When there is no time, both
            // branches return null.
            if (time.HasValue &&
                parameter is string format)
            {
                return time?.ToString(format);
            }
            else
            {
                return time?.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
