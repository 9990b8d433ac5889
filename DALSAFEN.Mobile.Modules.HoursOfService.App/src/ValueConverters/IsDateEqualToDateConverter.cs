/*
 * Tells whether all bound DateTime values fall on the same calendar day, ignoring the time of day.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    internal class IsDateEqualToDateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or unset value yields false. Every other value must be a DateTime, or Cast throws.
            if (values.Any(n => n == null || n == BindableProperty.UnsetValue))
                return false;

            // Date drops the time, so 08:00 and 23:59 on the same day compare equal.
            var eTimes = values?.Cast<DateTime>().Select(x => x.Date).ToList();
            // An empty values array has nothing to compare and yields false.
            if (!eTimes.Any())
                return false;

            var firstDate = eTimes.First();
            return eTimes.All(date => date == firstDate);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
