/*
 * Declares violation handling: an event that passes a log cycle with its violation warnings, an
 * asynchronous message calculation, and a synchronous lookup for a given cycle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IViolationsService
	{
		event Action<IDriverLogCycle, IEnumerable<IViolationWarningBase>> ViolationsCalculated;

		Task<IEnumerable<ViolationMessage>> CalculateViolationsMessages();

		/// <summary>
		/// The as-of timestamp is optional and defaults to null.
		/// </summary>
		IEnumerable<ViolationMessage> GetViolations(IDriverLogCycle cycle, DateTimeOffset? violationsAsOf = null);
	}
}
