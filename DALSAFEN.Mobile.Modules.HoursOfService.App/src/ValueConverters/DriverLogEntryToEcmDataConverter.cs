using System;
using System.Collections.Generic;
using System.Globalization;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// The odometer (the engine's, else the derived one) and engine hours recorded with the entry.
    /// </summary>
    public class DriverLogEntryToEcmDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IDriverLogEntry entry))
                return string.Empty;

            var parts = new List<string>();
            var odometer = entry.EngineOdometer ?? entry.DerivedOdometer;
            if (odometer.HasValue)
                parts.Add($"{odometer.Value:0.#} mi");
            if (entry.TotalEngineHours.HasValue)
                parts.Add($"{entry.TotalEngineHours.Value:0.#} h");

            return string.Join("  ", parts);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
