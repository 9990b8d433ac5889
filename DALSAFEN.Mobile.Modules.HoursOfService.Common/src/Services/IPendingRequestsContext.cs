/*
 * Combines assignment counts with property-change notification. It adds an auto-refresh toggle,
 * count refreshes with two optional flags, and a query of pending dates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IPendingRequestsContext : IAssignmentCounts, INotifyPropertyChanged
	{
		bool EnableAutoRefresh { get; set; }

		Task RefreshCountsAsync(bool includeUnassignedDriveTime = false, bool refreshUncertifiedDays = false);

		Task AutoRefreshAsync();

		Task<IEnumerable<DateTimeOffset>> GetPendingDatesAsync();
	}
}
