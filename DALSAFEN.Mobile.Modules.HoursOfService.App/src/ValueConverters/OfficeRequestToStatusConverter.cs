/*
 * Turns an IOfficeRequest into its localized status text. ApprovedOn takes precedence over
 * RejectedOn, and when neither is set the request reads as pending. Values that are not requests
 * return null.
 */
using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
	public class OfficeRequestToStatusConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is IOfficeRequest request)
			{
				if (request.ApprovedOn.HasValue)
					return Strings.EditRequest_Approved;
				if (request.RejectedOn.HasValue)
					return Strings.EditRequest_Rejected;
				return Strings.EditRequest_Pending;
			}
			return null;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException ();
		}
	}
}
