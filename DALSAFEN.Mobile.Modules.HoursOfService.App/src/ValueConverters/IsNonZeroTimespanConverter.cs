/*
 * Returns true when the bound TimeSpan is anything but zero, including a negative span. Any other
 * value, such as null or a non-TimeSpan, yields false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    internal class IsNonZeroTimespanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is TimeSpan timeSpan) ? timeSpan != TimeSpan.Zero : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
