/*
 * Tells whether a bound value is a DateTime on the device's current local day.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    internal class IsDateTodayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a DateTime yields false, and the time part is ignored.
            return value is DateTime && ((DateTime)value).Date == DateTime.Today;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
