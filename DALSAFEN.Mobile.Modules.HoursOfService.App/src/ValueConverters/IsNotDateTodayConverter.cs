/*
 * Returns true when a bound DateTime falls on a calendar day other than the device's local today.
 * Only the Date part is compared, and non-DateTime values, including DateTimeOffset, give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    internal class IsNotDateTodayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is DateTime dt) ? dt.Date != DateTime.Today : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
