/*
 * Declares the duty-day contract. It inherits data sync over IDutyDay records and history purging.
 * It adds lookups by date, by timestamp or by id, a combined download and upload, and log
 * submission over a time range. It also covers reading and updating shipping-document text for a
 * duty day.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDutyDayService : IDataSyncService<IDutyDay>, IPurgeHistoryService
	{
		/// <summary>
		/// Looking up by calendar date needs a rule set, while the timestamp overload below takes
		/// none.
		/// </summary>
		Task<IDutyDay> GetDutyDayAsync(DateTime date, IHosRuleSet rules);

		Task<IDutyDay> GetDutyDayAsync(DateTimeOffset timestamp);

		Task<IDutyDay> GetByIdAsync(int id);

		Task DownloadAndUpload();

		Task<bool> SumbitLogsToFMCSA(DateTimeOffset start, DateTimeOffset end, bool viaEmail, string comment);

		Task UpdateShippingDocumentsAsync(DateTimeOffset start, string newShippingDocuments);

		Task<string> GetShippingDocumentsForDutyDayAsync(DateTimeOffset? timestamp = null);

		Task<IEnumerable<IDutyDay>> GetKnownDutyDaysAsync();

		Task DownloadIfNeededAsync(bool forceDownload);

		/// <summary>
		/// The driver log entry sync service is supplied through this setter rather than as a
		/// method argument.
		/// </summary>
		void SetDriverLogEntrySyncService(IDriverLogEntrySyncService driverLogEntrySyncService);
	}
}
