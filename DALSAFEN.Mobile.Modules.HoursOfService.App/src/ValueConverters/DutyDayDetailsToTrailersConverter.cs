using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// The trailers pulled on the duty day, comma separated.
    /// </summary>
    public class DutyDayDetailsToTrailersConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var names = (value as IDutyDayWithDetails)?.Trailers?
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct();
            return names == null ? string.Empty : string.Join(", ", names);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
