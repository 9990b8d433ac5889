/*
 * Combines history purging with data sync over vehicle history entries that carry an odometer. It
 * adds TripStarted and TripEnded events, two start methods, one of which takes the driver log
 * service, a list of driver log vehicles, and the current entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IVehicleHistoryService : IPurgeHistoryService, IDataSyncService<IVehicleHistoryEntryWithOdometer>
	{
		event EventHandler<TripChangedEventArgs> TripStarted;

		event EventHandler<TripChangedEventArgs> TripEnded;

		Task<IEnumerable<IDriverLogVehicle>> GetDriverLogVehicles();

		void StartRecordingVehicleContextChanges();

		void StartListeningForChanges(IDriverLogService driverLogService);

		Task<IVehicleHistoryEntry> GetCurrentAsync();
	}
}
