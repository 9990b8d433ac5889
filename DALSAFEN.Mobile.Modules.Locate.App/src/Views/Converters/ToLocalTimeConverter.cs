using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Locate.App.Views.Converters
{
    /// <summary>
    /// Shows a stored (UTC) time in the device's time zone.
    /// </summary>
    public class ToLocalTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTimeOffset offset:
                    return offset.ToLocalTime();
                case DateTime dateTime:
                    return dateTime.ToLocalTime();
                default:
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
