/*
 * Declares a method that starts listening for changes, an asynchronous conditional refresh, and a
 * distance-limit check that takes a logging exemption and returns the remaining distance.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface ILoggingExemptionViolationService
	{
		void StartListeningForChanges();

		Task RefreshIfNeededAsync();

		Task<LoggingExemptionDistanceRemaining> ValidateDistanceLimit(HosLoggingExemption loggingExemption);
	}
}
