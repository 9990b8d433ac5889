/*
 * Combines claim handling for rule exceptions with an event whose argument is the claimed shift
 * exception, and the same ranged history query that IDutyExceptionHistoryService declares.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDutyExceptionService : IClaimService<IHosRuleException>
	{
		event EventHandler<IClaimedShiftDutyException> ExceptionClaimed;

		Task<IEnumerable<ILocalClaimedShiftDutyException>> GetClaimedShiftDutyExceptions(DateTimeOffset start, DateTimeOffset stop);
	}
}
