/*
 * Declares the duty-status monitor. It exposes the current operator status, the time that status
 * was updated, and override and moving flags. It declares the StatusChanged and RequestAssetSearch
 * events. It accepts engine and ignition readings, each tagged with the asset they came from.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IDutyStatusMonitoringService
	{
		event EventHandler<IOperatorDutyStatusEvent> StatusChanged;

		event Action RequestAssetSearch;

		HosOperatorDutyStatus CurrentOperatorStatus { get; }

		DateTimeOffset DutyStatusUpdateTimeUtc { get; }

		bool UserCanOverrideStatus { get; }

		bool IsMoving { get; }

		bool TrySetOperatorStatus(HosOperatorDutyStatus status);

		/// <summary>
		/// The driver log service is handed in when monitoring starts, so it must already exist at
		/// that point.
		/// </summary>
		void StartMonitoring(IDriverLogService driverLogService);

		Task RefreshCurrentStatus();

		/// <summary>
		/// The asset parameter is fully qualified to use the shared framework IAsset model.
		/// </summary>
		Task ProcessNewEngineReadingAsync(Shared.Mobile.Framework.Common.Models.IAsset source, IEngineControlModuleReading reading);

		Task ProcessNewIgnitionReadingAsync(Shared.Mobile.Framework.Common.Models.IAsset source, IIgnitionStateChangeMessage reading);
	}
}
