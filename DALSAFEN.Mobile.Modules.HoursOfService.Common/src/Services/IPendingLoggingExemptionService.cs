/*
 * Exposes a nullable pending logging exemption, together with a method that starts listening for
 * changes and an asynchronous refresh.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IPendingLoggingExemptionService
	{
        HosLoggingExemption? PendingExemption { get; }

		void StartListeningForChanges();

        Task RefreshAsync();
	}
}
