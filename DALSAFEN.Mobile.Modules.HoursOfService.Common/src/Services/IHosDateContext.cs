/*
 * Holds a settable current date, declares a DateChanged event, and offers an asynchronous Refresh.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IHosDateContext
	{
		event EventHandler DateChanged;

		DateTime CurrentDate { get; set; }

		Task Refresh();
	}
}
