/*
 * Maps an IOfficeRequest to a status color. Approved is checked first, then rejected, and anything
 * else is treated as pending, so a request with both dates set shows as approved. Any value that
 * is not an IOfficeRequest returns null.
 */
using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
	public class OfficeRequestToColorConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is IOfficeRequest request)
			{
				// Color of Approved
				if (request.ApprovedOn.HasValue)
					return Application.Current.GetResource<Color> ("HOS_OK_Color", Color.Green);
				// Color of Reject
				if (request.RejectedOn.HasValue)
					return Application.Current.GetResource<Color> ("HOS_Delete", Color.Red );
				// Color of Pending
				return Application.Current.GetResource<Color> ("HOS_Color_Highlight", Color.Yellow);
			}
			return null;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException ();
		}
	}
}
