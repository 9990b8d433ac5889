/*
 * Formats a TimeSpan as whole total hours and two-digit minutes, so a span over a day keeps
 * counting hours: 27h05m gives "27:05". Non-TimeSpan values give an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    internal class TimeSpanTruncateHoursValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan ts)
                return $"{Math.Floor(ts.TotalHours)}:{ts.Minutes:00}";
            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
