/*
 * Builds a summary label for the selected edit-request status filters. One status shows its own
 * name, and two are joined through the EditRequestStatus_And format string. Any other count,
 * including zero or three, and any non-enumerable value, shows the All label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
	public class StatusFiltersToTextConverter : IValueConverter
    {
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    if (value is IEnumerable<EditRequestStatus> statuses)
		    {
				// Count and ElementAt each enumerate the bound sequence again, so the collection
				// is walked several times per conversion.
				if (statuses.Count() == 1)
					return StatusToString(statuses.Single());
				if (statuses.Count() == 2)
					return String.Format(Strings.EditRequestStatus_And, StatusToString(statuses.ElementAt(0)), StatusToString(statuses.ElementAt(1)));
		    }
		    return Strings.All;
	    }

		/// <summary>
		/// Statuses other than Approved, Rejected and Pending map to null. A null returns as-is for
		/// one filter, and String.Format renders it as empty text inside the two-item label.
		/// </summary>
		private string StatusToString(EditRequestStatus status)
		{
			switch (status)
			{
				case EditRequestStatus.Approved:
					return Strings.EditRequest_Approved;
				case EditRequestStatus.Rejected:
					return Strings.EditRequest_Rejected;
				case EditRequestStatus.Pending:
					return Strings.EditRequest_Pending;
				default:
					return null;
			}
		}

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    throw new NotImplementedException();
	    }
    }
}
