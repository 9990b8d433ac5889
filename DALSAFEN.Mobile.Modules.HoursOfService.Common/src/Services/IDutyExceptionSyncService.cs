/*
 * Combines data sync over locally claimed duty exceptions with history purging, and adds two start
 * methods that take no arguments, one for changes and one for login.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDutyExceptionSyncService : IDataSyncService<ILocalClaimedShiftDutyException>, IPurgeHistoryService
	{
		void StartListeningForChanges();

		void StartListeningForLogin();
	}
}
