/*
 * Keeps a local queue of location-service and location-permission states and uploads it, oldest
 * first, as setting-change messages. EnqueueLocationServiceStatusForUpload saves a new record,
 * with the last location and the battery level, only when no record exists or the latest one
 * differs in either flag. UploadAsync sends each record that has no upload timestamp and stamps
 * and re-saves it once sent. It then deletes records uploaded earlier, so the last uploaded record
 * stays as the baseline for the next comparison. A failed upload ends the run and leaves the rest
 * pending for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
	public class LocationServiceStatusQueueService :
		ILocationServiceStatusQueueService,
		IDataSyncService<ILocationServiceStatus>
	{
		/// <summary>
		/// Sent as SettingName; the changed flag goes in Value as bool.ToString(), "True" or
		/// "False".
		/// </summary>
		internal const string LOCATION_PERMISSION_SETTING_CHANGED = "Full Location Permission Given";
		internal const string LOCATION_SERVICE_STATE_CHANGED = "Location Service Enabled";

		private ILocalCommandHandler<ISaveLocationServiceStatusCommand> _localStatusSaveHandler;
		private ILocalQueryHandler<IGetLocationServiceStatus, IEnumerable<ILocationServiceStatus>> _localStatusQueryHandler;
		private IOnlineCommandHandler<ISaveSettingChangeCommand> _onlineUploadStatusCommandHandler;
		private ILocalCommandHandler<IRemoveLocationServiceStatusCommand> _localRemoveCommandHandler;
		private ILocationSourceService _locationSourceService;
		private IBatteryInfo _batterySourceService;

		public LocationServiceStatusQueueService(
			ILocalCommandHandler<ISaveLocationServiceStatusCommand> localStatusSaveHandler,
			ILocalQueryHandler<IGetLocationServiceStatus, IEnumerable<ILocationServiceStatus>> localQueryHandler,
			IOnlineCommandHandler<ISaveSettingChangeCommand> onlineUploadStatusCommandHandler,
			ILocalCommandHandler<IRemoveLocationServiceStatusCommand> localRemoveCommandHandler,
			ILocationSourceService locationSourceService,
			IBatteryInfo batterySourceService
			)
		{
			_localStatusSaveHandler = localStatusSaveHandler;
			_localStatusQueryHandler = localQueryHandler;
			_onlineUploadStatusCommandHandler = onlineUploadStatusCommandHandler;
			_localRemoveCommandHandler = localRemoveCommandHandler;
			_locationSourceService = locationSourceService;
			_batterySourceService = batterySourceService;
		}

		#region IDataSyncService
		/// <summary>
		/// Nothing is downloaded for this data, so the task completes at once.
		/// </summary>
		public Task DownloadAsync()
		{
			return Task.CompletedTask;
		}

		public async Task UploadAsync()
		{
			// Get all persisted records
			var statusList = (await _localStatusQueryHandler.HandleAsync(new StatusRequest()))
				?.OrderBy(s => s.Timestamp);

			// Pull all unuploaded status records into a new list (so we can remove records from it as they're processed.)
			var localOnlyRecords = statusList?.Where(s => s.UploadedTimestamp == null).ToList();

			// If we have unuploaded records, let's try to upload the records. (Could be 1 or more)
			if (localOnlyRecords?.Any() == true)
			{
				// Picks the record with the latest UploadedTimestamp, counting null as MinValue;
				// the strict > keeps b on ties, so when nothing has been uploaded the result is
				// the newest record, whose timestamp is null.
				var lastUploaded = statusList.Aggregate((a, b) => (a.UploadedTimestamp ?? DateTimeOffset.MinValue) > (b.UploadedTimestamp ?? DateTimeOffset.MinValue) ? a : b);

				if (lastUploaded?.UploadedTimestamp == null)
				{
					// A default StatusData has both flags false, so a first record with permission
					// true names the permission setting, and a first record with both flags false
					// names no setting.
					lastUploaded = new StatusData();
				}

				bool uploaded = true;
				try
				{
					// If we have any unuploaded records, upload and persist one at a time in chronological order.
					while (uploaded && localOnlyRecords?.Any() == true)
					{
						// localOnlyRecords keeps the Timestamp order of statusList, so First is
						// the oldest pending record.
						var record = localOnlyRecords.First();

						var message = (new UploadSettingChangeCommand
						{
							BatteryLevel = record.BatteryLevel,
							Timestamp = record.Timestamp,
							Location = record.Location
						});

						// A permission change is checked first; if neither flag differs from the
						// baseline, SettingName and Value stay null.
						if (lastUploaded.FullPermissionGiven != record.FullPermissionGiven)
						{
							message.SettingName = LOCATION_PERMISSION_SETTING_CHANGED;
							message.Value = record.FullPermissionGiven.ToString();
						}
						else if (lastUploaded.ServiceEnabled != record.ServiceEnabled)
						{
							message.SettingName = LOCATION_SERVICE_STATE_CHANGED;
							message.Value = record.ServiceEnabled.ToString();
						}

						IOnlineResult result = await _onlineUploadStatusCommandHandler.HandleAsync(message);

						// A failure ends the while loop; the remaining records keep a null
						// UploadedTimestamp and are retried on the next UploadAsync.
						uploaded = result.IsSuccessful;

						// If the upload succeeds, update the record to be uploaded for future queries and remove it from
						// the list so it doesn't get uploaded again.
						if (uploaded)
						{
							// Removing the record from the list makes First return the next one on
							// the following pass.
							localOnlyRecords.Remove(record);
							record.UploadedTimestamp = DateTimeOffset.Now;
							await _localStatusSaveHandler.HandleAsync(new SaveCommand(new[] { record }));
							// The just-sent record becomes the baseline the next record is
							// compared against.
							lastUploaded = record;

							// Remove records uploaded before the current one, which stays as the baseline for future changes
							var recordsToRemove = statusList.Where(status => status.UploadedTimestamp < record.UploadedTimestamp);
							// The lazy query runs when RemoveCommand calls ToList, after this
							// record is stamped; pending records have a null UploadedTimestamp,
							// the lifted < gives false for them, so they are never removed.
							await _localRemoveCommandHandler.HandleAsync(new RemoveCommand(recordsToRemove));
						}
					}
				}
				catch (Exception e)
				{
					// An exception from the upload, save or remove is logged and stops the run;
					// records not yet stamped stay pending.
					Log.Error(e);
				}
			}
		}
		#endregion

		public async Task EnqueueLocationServiceStatusForUpload(bool locationServiceIsAvailable, bool hasFullLocationPermissions)
		{
			var location = await _locationSourceService.GetLastLocation();

			if (location == null)
			{
				// The location is asked for once more; if it is still null, the record is saved
				// with no location.
				location = await _locationSourceService.GetLastLocation();
			}

			// The charge is scaled by 100 and truncated by the cast, e.g. 0.567 gives 56.7 and
			// then 56; with no battery service the null propagates and 0 is stored.
			var newRecord = new SaveCommand(
				locationServiceIsAvailable,
				hasFullLocationPermissions,
				location,
				(int)(_batterySourceService?.ChargePercent * 100 ?? 0));

			var existingRecords = await _localStatusQueryHandler.HandleAsync(new StatusRequest());

			// Example: if the latest record is enabled without full permission, a call with
			// enabled and full permission saves a new record, while a repeat of the same state
			// saves nothing.
			if (existingRecords == null || existingRecords.Count() == 0 || (
					existingRecords.Any() &&
					!(
						existingRecords.OrderBy(s => s.Timestamp).Last() is ILocationServiceStatus last &&
						last.FullPermissionGiven == hasFullLocationPermissions &&
						last.ServiceEnabled == locationServiceIsAvailable
						)
					))
			{
				await _localStatusSaveHandler.HandleAsync(newRecord);
			}
		}
		/// <summary>
		/// Plain holder for one status; UploadAsync also uses a default one as the all-false
		/// baseline.
		/// </summary>
		private class StatusData : ILocationServiceStatus
		{
			#region ILocationServiceStatus Properties
			public bool ServiceEnabled { get; set; }

			public bool FullPermissionGiven { get; set; }

			public DateTimeOffset Timestamp { get; set; }

			public DateTimeOffset? UploadedTimestamp { get; set; }

			public ILocation Location { get; set; }

			public int BatteryLevel { get; set; }
			#endregion
		}
		private class SaveCommand : ISaveLocationServiceStatusCommand
		{
			#region ISaveLocationServiceStatusCommand Properties
			public IEnumerable<ILocationServiceStatus> LocationServiceStatuses { get; set; }
			#endregion

			/// <summary>
			/// The new record is stamped now and has a null UploadedTimestamp, so UploadAsync
			/// treats it as pending.
			/// </summary>
			public SaveCommand(bool locationServiceIsAvailable, bool hasFullLocationPermissions, ILocation location, int batteryLevel)
			{
				LocationServiceStatuses = new List<ILocationServiceStatus>()
				{
					new StatusData
					{
						ServiceEnabled = locationServiceIsAvailable,
						FullPermissionGiven = hasFullLocationPermissions,
						Location = location,
						Timestamp = DateTimeOffset.Now,
						BatteryLevel = batteryLevel
					}
				};
			}

			public SaveCommand(IEnumerable<ILocationServiceStatus> existing)
			{
				// ToList copies the records into a new list, so later changes to the source
				// sequence don't alter the command.
				LocationServiceStatuses = existing?.ToList();
			}
		}
		private class UploadSettingChangeCommand : ISaveSettingChangeCommand
		{
			#region ISaveSettingChangeCommand Properties

			public string SettingName { get; set; }

			public string Value { get; set; }

			public DateTimeOffset Timestamp { get; set; }

			public ILocation Location { get; set; }

			public int BatteryLevel { get; set; }
			#endregion
		}
		/// <summary>
		/// Carries no filter; UploadAsync and the enqueue check work on every stored record.
		/// </summary>
		private class StatusRequest : IGetLocationServiceStatus
		{
		}

		private class RemoveCommand : IRemoveLocationServiceStatusCommand
		{
			#region IRemoveLocationServiceStatusCommand Properties

			public IEnumerable<ILocationServiceStatus> LocationServiceStatuses { get; set; }
			#endregion
			public RemoveCommand(IEnumerable<ILocationServiceStatus> existing)
			{
				// ToList evaluates a lazy sequence here, fixing which records are removed at the
				// moment the command is built.
				LocationServiceStatuses = existing?.ToList();
			}
		}
	}
}
