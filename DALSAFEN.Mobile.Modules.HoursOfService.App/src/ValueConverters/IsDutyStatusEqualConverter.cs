/*
 * Tells whether a bound operator duty status equals the status given as the converter parameter,
 * for example to select a status option.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    public class IsDutyStatusEqualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both value and parameter must be the enum type itself; a parameter given as a plain
            // string never matches and yields false.
            if (value is DALSAFEN.Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus status
                && parameter is DALSAFEN.Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus target)
            {
                return status == target;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
