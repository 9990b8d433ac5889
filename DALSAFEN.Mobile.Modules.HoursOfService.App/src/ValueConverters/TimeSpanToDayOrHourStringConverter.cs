/*
 * Formats a TimeSpan with days once it reaches 24 hours, otherwise as hours and minutes. For
 * example, 26h30m gives "1d 2h 30m" and 5h07m gives "5h 7m"; seconds are dropped. Non-TimeSpan
 * values pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
	public class TimeSpanToDayOrHourStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is TimeSpan span)
			{
				if (span.TotalHours >= 24)
					return span.ToString("d\\d\\ h\\h\\ m\\m");

				return span.ToString("h\\h\\ m\\m");
			}

			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
