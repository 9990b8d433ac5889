/*
 * Declares claim handling for duty exemptions, mapping an exemption to a duty status, a ranged
 * query of claimed exemptions, and disengaging an exemption.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDutyExemptionService : IClaimService<IHosDutyExemption>
	{
		HosOperatorDutyStatus? GetAssociatedDutyStatus(IHosDutyExemption exemption);

		/// <summary>
		/// Both bounds default to null, so callers may leave out either end of the range.
		/// </summary>
		Task<IEnumerable<IShiftDutyExemption>> GetClaimedExemptionsAsync(DateTimeOffset? start = null, DateTimeOffset? end = null);

		Task DisengageExemptionAsync(IHosDutyExemption exemption);
	}
}
