/*
 * Shows a violation's source timestamp converted into the violation's own time zone, formatted
 * with the localized Violation_Timestamp_Format string. If the value is not a ViolationMessage, or
 * it lacks a source timestamp or a time zone, an empty string is returned.
 */
using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    public class ViolationTimeStampConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is ViolationMessage violationMessage)
            {
                // Timestamp is nullable, and both it and TimeZone must be present before
                // ConvertTime runs; a missing Source short-circuits to null through the
                // conditional access.
                if (violationMessage?.Source?.Timestamp != null &&
                    violationMessage?.TimeZone != null)
                    return TimeZoneInfo
                        .ConvertTime(violationMessage.Source.Timestamp.Value, violationMessage.TimeZone)
                        .ToString(Strings.Violation_Timestamp_Format);
            }
            return string.Empty;
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
