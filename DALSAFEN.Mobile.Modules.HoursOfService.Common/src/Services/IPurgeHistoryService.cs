/*
 * Gives each purging service a settable maximum history age and an asynchronous PurgeHistory.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IPurgeHistoryService
	{
		TimeSpan MaxHistoryAge { get; set; }

		Task PurgeHistory();
	}
}
