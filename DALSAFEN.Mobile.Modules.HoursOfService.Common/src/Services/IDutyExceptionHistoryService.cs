/*
 * Declares one query that returns locally stored claimed duty exceptions between a start offset
 * and a stop offset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDutyExceptionHistoryService
	{
		Task<IEnumerable<ILocalClaimedShiftDutyException>> GetClaimedShiftDutyExceptions(DateTimeOffset start, DateTimeOffset stop);
	}
}
