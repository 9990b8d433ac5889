/*
 * Declares the rules contract on top of history purging. The current rule set and the required
 * inspections are read synchronously. Refreshing, saving per-asset rules and most duty-day time
 * calculations are asynchronous. EffectiveRuleChanged is an event that passes no arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IHosRulesService : IPurgeHistoryService
	{
		event Action EffectiveRuleChanged;

		IHosRuleSet GetCurrentRuleSet();

		IHosRequiredInspections GetRequiredInspections();

		Task RefreshRuleSetIfNeeded(bool forceRefresh = false);

		Task SaveAssetRules(IEnumerable<IMotorCarrierVehicleWithRules> assetsWithRules);

		Task<TimeSpan> GetDayStartTimeAsync(DateTime? date = null);

		/// <summary>
		/// This is the only time helper here that is synchronous; the day-start and duty-date
		/// helpers return tasks.
		/// </summary>
		DateTimeOffset ConvertToRuleTimeZone(DateTimeOffset timestamp);

		Task<DateTime> GetDutyDateAsync(DateTimeOffset timestamp);

		Task<DateTimeOffset> GetDutyDayStartForEvent(DateTimeOffset timestamp);
	}
}
