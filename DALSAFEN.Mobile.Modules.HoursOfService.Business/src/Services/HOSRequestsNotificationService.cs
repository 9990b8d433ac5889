/*
 * Polls for driver log edit requests and drive time assignments while a driver is current, and
 * pushes a screen showing how many new ones arrived. A driver change resets the known id lists and
 * starts or stops a timer, and each tick compares freshly fetched ids with the last known ones.
 * While the operator is driving, the counts are held back and the screen is shown on the next duty
 * status change instead. Init must be called before any of this starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Navigation;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
	class HOSRequestsNotificationService : IHOSRequestsNotificationService
	{
		private readonly IStateMachine _stateMachine;
		private readonly IDriverLogEditRequestService _driverLogEditRequestService;
		private readonly IDriverContextService _driverContextService;
		private readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
		private readonly IDriveTimeService _driveTimeService;
		private readonly IPlatformServices _platformServices;
		private readonly Timer _refreshTimer;

		private IDisplayPendingEditRequestsViewModel _display;

		/// <summary>
		/// Ids seen on the last fetch; an id counts as new only if it is absent here. Locked
		/// because timer ticks run on pool threads alongside event handlers.
		/// </summary>
		private List<int> _lastKnownDriverLogEditRequests = new List<int>();
		private List<int> _lastKnownDriveTimeAssignments = new List<int>();
		/// <summary>
		/// Counts held back while driving; when set, the next update shows them instead of fetching
		/// again.
		/// </summary>
		private int? _displayRequestCount;
		private int? _displayAssignmentCount;
		public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(30);

		public HOSRequestsNotificationService(IStateMachine stateMachine, IDriverLogEditRequestService driverLogEditRequestService, IDriverContextService driverContext, IDutyStatusMonitoringService dutyStatusMonitoringService, IDriveTimeService driveTimeService, IPlatformServices platformServices)
		{
			_stateMachine = stateMachine;
			_driverLogEditRequestService = driverLogEditRequestService;
			_driverContextService = driverContext;
			_dutyStatusMonitoringService = dutyStatusMonitoringService;
			_driveTimeService = driveTimeService;
			_platformServices = platformServices;
			// Created stopped (due time and period of -1); it only runs once a current driver is
			// set.
			_refreshTimer = new Timer(TimerFired, null, -1, -1);
		}

		public void Init()
		{
			_driverContextService.CurrentDriverChanged += DriverContext_CurrentDriverChanged;
		}

		private async void DriverContext_CurrentDriverChanged(object sender, IDriver e)
		{
			// Refreshing here makes the new driver's existing items the baseline, so they are not
			// announced as new on the first tick.
			await RefreshKnownEditRequests();
			await RefreshKnownDriveTimeAssignments();
			_displayRequestCount = null;
			_displayAssignmentCount = null;
			if (_driverContextService?.CurrentDriver != null)
				_refreshTimer.Change(Interval, Interval);
			else
				_refreshTimer.Change(-1, -1);

			// Drops any notification that was waiting for a duty status change.
			_dutyStatusMonitoringService.StatusChanged -= DutyStatusMonitoringService_StatusChanged;
		}

		private void TimerFired(object args)
		{
			UpdateEditRequestNotificationDisplay();
		}
		
		// returns the number of new edit requests found
		private async Task<int> RefreshKnownEditRequests()
		{
			var editRequests = await _driverLogEditRequestService.GetAllEditRequestsAsync(false);
			var ids = editRequests?.Select(request => request.Id) ?? Enumerable.Empty<int>();
			int newRequests = 0;
			lock (_lastKnownDriverLogEditRequests)
			{
				// Known ids 1 and 2 with fetched ids 2, 3 and 4 give 2 new, and the known list
				// becomes 2, 3, 4. A null result from the service counts as no items and empties
				// the list.
				newRequests = ids?.Where(request => !_lastKnownDriverLogEditRequests.Contains(request))?.Count() ?? 0;
				_lastKnownDriverLogEditRequests.Clear();
				_lastKnownDriverLogEditRequests.AddRange(ids);
			}
			return newRequests;
		}


		// returns the number of new drive time assignments found
		private async Task<int> RefreshKnownDriveTimeAssignments()
		{
			var assignments = await _driveTimeService.GetDriveTimeAssignmentsAsync();
			var ids = assignments?.Select(assignment => assignment.Id) ?? Enumerable.Empty<int>();
			int newAssignments = 0;
			lock (_lastKnownDriveTimeAssignments)
			{
				newAssignments = ids?.Where(assignment => !_lastKnownDriveTimeAssignments.Contains(assignment))?.Count() ?? 0;
				_lastKnownDriveTimeAssignments.Clear();
				_lastKnownDriveTimeAssignments.AddRange(ids);
			}
			return newAssignments;
		}

		internal async void UpdateEditRequestNotificationDisplay()
		{
			if (_driverContextService?.CurrentMotorCarrier != null)
			{
				Log.Verbose("Checking for new edit requests");
				// A held count skips the fetch; otherwise the fetch both counts new items and
				// moves the baseline, so each item is reported once.
				var newRequests = _displayRequestCount ?? await RefreshKnownEditRequests();
				var newAssignments = _displayAssignmentCount ?? await RefreshKnownDriveTimeAssignments();

				if ((newRequests > 0) || (newAssignments > 0))
				{
					// if driving, we will open this screen when the duty status changes
					if (_dutyStatusMonitoringService.CurrentOperatorStatus == HosOperatorDutyStatus.Driving)
					{
						_displayRequestCount = newRequests;
						_displayAssignmentCount = newAssignments;
						// Removing before adding keeps a single subscription even when several
						// ticks arrive while driving.
						_dutyStatusMonitoringService.StatusChanged -= DutyStatusMonitoringService_StatusChanged;
						_dutyStatusMonitoringService.StatusChanged += DutyStatusMonitoringService_StatusChanged;
						Log.Info("CrossModuleNotificationService | Operator status is Driving, delaying showing notification about new edit requests");
						return;
					}
					_displayRequestCount = null;
					_displayAssignmentCount = null;
					// An open screen is updated in place instead of pushing another; the Dismissed
					// handler clears the reference so later items push a fresh screen.
					if (_display == null)
					{
						var nav = _stateMachine?.CurrentState?.CurrentViewModel?.Navigator;
						if (nav != null)
						{
							// Navigation is marshalled to the main thread because this method is
							// also reached from timer threads.
							_platformServices.BeginInvokeOnMainThread(async () =>
							{
								await nav.PushAsync((IDisplayPendingEditRequestsViewModel vm) =>
								{
									_display = vm;
									vm.DriverLogEditRequestCount = newRequests;
									vm.DriveTimeAssignmentCount = newAssignments;
									vm.Dismissed += () => _display = null;
								}, true);
							});
						}
						else
						{
							Log.Warning("CrossModuleNotificationService | Couldn't get navigator to display edit requests message");
						}
					}
					else
					{
						_display.DriverLogEditRequestCount = newRequests;
						_display.DriveTimeAssignmentCount = newAssignments;
					}
				}
			}
		}

		private void DutyStatusMonitoringService_StatusChanged(object sender, Shared.HoursOfService.Common.Models.IOperatorDutyStatusEvent e)
		{
			UpdateEditRequestNotificationDisplay();
		}
	}
}
