using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// True when the displayed entry may be deleted.
    /// </summary>
    public class CanDeleteDriverLogEntryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DriverLogEntryDisplay entry && entry.CanDelete;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
