/*
 * Turns a record origin into localized label text for Xamarin.Forms bindings, picking a resource
 * string per enum case and otherwise falling back to the unidentified-driver label; conversion
 * runs one way only.
 */
using System;
using System.Globalization;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// Maps each record origin to its display text.
    /// </summary>
    public class RecordOriginToTextConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // The type pattern also rejects null and boxed values of other types, which skip the
            // switch and reach the fallback below.
            if (value is HosRecordOrigin origin)
            {
                switch (origin)
                {
                    // Each case returns at once, so no case falls through to the next.
                    case HosRecordOrigin.AutomaticallyRecorded:
                        return Strings.RecordOrigin_AutomaticallyRecorded;

                    case HosRecordOrigin.EditRequested:
                        return Strings.RecordOrigin_EditRequested;

                    case HosRecordOrigin.EnteredByOperator:
                        return Strings.RecordOrigin_EnteredByDriver ;

                    case HosRecordOrigin.FromUnidentifiedOperator:
                        return Strings.RecordOrigin_FromUnidentifiedDriver;
                }
            }
            // Unknown origins, and values that are not HosRecordOrigin, are labelled as
            // unidentified driver rather than left blank.
            return Strings.RecordOrigin_FromUnidentifiedDriver;
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            // Returning null gives no origin back, so this converter suits display-only bindings,
            // not two-way ones.
            return null;
        }
    }
}
