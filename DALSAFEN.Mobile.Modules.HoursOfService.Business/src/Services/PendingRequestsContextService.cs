/*
 * Keeps counts of pending hours-of-service items (uncertified logs, open edit requests, open drive
 * time assignments and pending unassigned drive time) in static fields shared by every instance.
 * Each time a count is rewritten, it raises PropertyChanged through one shared static event.
 * RefreshCountsAsync starts the per-kind update methods together; each one queries its service and
 * publishes its own count. AutoRefreshAsync does the same only while EnableAutoRefresh is set. A
 * session change zeroes the counts, and GetPendingDatesAsync gathers the log dates those pending
 * items affect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class PendingRequestsContextService : IPendingRequestsContext
    {
        /// <summary>
        /// All state here is static, so counts, the auto-refresh flag and event subscribers outlive
        /// any single instance until Reset clears them.
        /// </summary>
        private static int _uncertifiedLogsCount = 0;
        private static int _editRequestCount = 0;
        private static int _driveTimeAssignmentsCount = 0;
        private static int _unassignedDriveTimeCount = 0;
        private static ISecurityContextAccessor _securityContextAccessor;
        /// <summary>
        /// Backs the instance PropertyChanged event, so a handler added through any instance
        /// receives notifications raised by every instance.
        /// </summary>
        private static event PropertyChangedEventHandler _commonPropertyChangedEvent;

        private static bool _enableAutoRefresh = false;

        public int UncertifiedLogsCount => _uncertifiedLogsCount;

        public int EditRequestCount => _editRequestCount;

        public int DriveTimeAssignmentsCount => _driveTimeAssignmentsCount;

        public int UnassignedDriveTimeCount => _unassignedDriveTimeCount;

        public bool EnableAutoRefresh { get => _enableAutoRefresh; set => _enableAutoRefresh = value; }

        private readonly ICertificationService _certificationService;
        private readonly IDriverLogEditRequestService _driverLogEditRequestService;
        private readonly IDriveTimeService _driveTimeService;
        private readonly IUnassignedDriveTimeService _unassignedDriveTimeService;
        private readonly IVehicleContextService _vehicleContextService;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _commonPropertyChangedEvent += value;
            remove => _commonPropertyChangedEvent -= value;
        }

        /// <summary>
        /// Clearing the stored accessor lets the next constructed instance take and subscribe to
        /// its accessor again.
        /// </summary>
        internal static void Reset()
        {
            _commonPropertyChangedEvent = null;
            _securityContextAccessor = null;
            _uncertifiedLogsCount = 0;
            _editRequestCount = 0;
            _driveTimeAssignmentsCount = 0;
            _unassignedDriveTimeCount = 0;
            _enableAutoRefresh = false;
        }

        public PendingRequestsContextService(ICertificationService certificationService,
                                             IDriverLogEditRequestService driverLogEditRequestService,
                                             IDriveTimeService driveTimeService,
                                             IUnassignedDriveTimeService unassignedDriveTimeService,
                                             IVehicleContextService vehicleContextService,
                                             ISecurityContextAccessor securityContextAccessor)
        {
            _certificationService = certificationService;
            _driverLogEditRequestService = driverLogEditRequestService;
            _driveTimeService = driveTimeService;
            _unassignedDriveTimeService = unassignedDriveTimeService;
            _vehicleContextService = vehicleContextService;
            // Only the first instance since startup or the last Reset keeps its accessor and
            // subscribes; later instances' accessor arguments are ignored, so the session handler
            // is attached once rather than once per instance.
            if (_securityContextAccessor == null)
            {
                _securityContextAccessor = securityContextAccessor;
                _securityContextAccessor.ActiveSessionChanged += ActiveSessionChanged;
            }
        }

        /// <summary>
        /// Zeroes the counts without raising PropertyChanged, so listeners are not told until a
        /// later update writes each count again.
        /// </summary>
        private void ActiveSessionChanged(object sender, EventArgs e)
        {
            _uncertifiedLogsCount = 0;
            _editRequestCount = 0;
            _driveTimeAssignmentsCount = 0;
            _unassignedDriveTimeCount = 0;
        }

        public Task RefreshCountsAsync(bool includeUnassignedDriveTime = false, bool refreshUncertifiedDays = false)
        {
            // The three updates start as soon as this list is built and run concurrently; each
            // writes only its own count field.
            List<Task> tasks = new List<Task>()
            {
                UpdateCertificationCountAsync(refreshUncertifiedDays),
                UpdateEditRequestCountAsync(),
                UpdateDriveTimeAssignmentsAsync()
            };

            // Unassigned drive time is counted only when asked for, as AutoRefreshAsync does by
            // passing true.
            if (includeUnassignedDriveTime)
            {
                tasks.Add(UpdateUnassignedDriveTimeAsync());
            }

            // The returned task faults if any update throws, while counts already written by the
            // other updates remain.
            return Task.WhenAll(tasks);
        }

        public async Task AutoRefreshAsync()
        {
            if (EnableAutoRefresh)
            {
                // Refreshes all four counts but never requests the uncertified-days re-fetch.
                await RefreshCountsAsync(true, false);
            }
        }

        /// <summary>
        /// Dates are appended in stages: uncertified day starts, then start dates of edit requests
        /// that are neither approved nor rejected, then the affected dates of open drive time
        /// assignments.
        /// </summary>
        public async Task<IEnumerable<DateTimeOffset>> GetPendingDatesAsync()
        {
            var pendingDates = new List<DateTimeOffset>();

            try
            {
                var uncertifiedDays = await _certificationService.GetRecentUncertifiedDutyDays();
                // A null result from any service is treated as an empty list rather than causing a
                // failure.
                pendingDates.AddRange(uncertifiedDays?.Select(day => day.DayStart) ?? Enumerable.Empty<DateTimeOffset>());

                var editRequests = await _driverLogEditRequestService.GetAllEditRequestsAsync(true);
                pendingDates.AddRange(
                    (editRequests ?? Enumerable.Empty<IDriverLogEditRequestGroup>())
                    .Where(request => !request.ApprovedOn.HasValue && !request.RejectedOn.HasValue && request.LogStartedOn.HasValue)
                    .Select(request => request.LogStartedOn.Value)
                    );

                // First
                // Log our pending drive time assignments
                var driveTimeAssignments = await _driveTimeService.GetDriveTimeAssignmentsAsync();
                // Assignments with null AffectsLogDates contribute nothing, and null entries
                // inside that list are skipped.
                pendingDates.AddRange(
                    (driveTimeAssignments ?? Enumerable.Empty<IDriveTimeAssignment>())
                    .Where(assignment => !assignment.ApprovedOn.HasValue && !assignment.RejectedOn.HasValue)
                    .SelectMany(assignment => assignment.AffectsLogDates ?? Enumerable.Empty<DateTimeOffset?>())
                    .Where(day => day.HasValue)
                    .Select(day => day.Value));

                // Then
                // Log our unassigned drive time
                pendingDates = pendingDates.Distinct().ToList();
                // The list has been de-duplicated before this step, but the unassigned dates added
                // below are not passed through Distinct.
                var unassignedDriveTime = await _unassignedDriveTimeService.GetUnassignedOperationRecords();
                // An unassigned timestamp is kept only if no listed date lies at or within 24
                // hours before it. For example, with a pending date at midnight, a timestamp ten
                // hours later is dropped, while one 25 hours later is added.
                pendingDates.AddRange(
                    (unassignedDriveTime ?? Enumerable.Empty<IUnassignedOperationRecord>())
                    .SelectMany(driveTime => driveTime.AffectsLogDates ?? Enumerable.Empty<DateTimeOffset?>())
                    .Where(day => day.HasValue)
                    .Select(day => day.Value)
                    .Where(timestamp => !pendingDates.Any(
                        pending => pending <= timestamp && pending.AddDays(1) > timestamp)));
            }
            catch (Exception ex)
            {
                // Any failure is logged and the dates gathered up to that point are returned, so
                // callers never see the exception.
                DALSAFEN.Shared.Mobile.Framework.Services.Log.Error(ex, "PendingRequestsContextService | While getting pending requests:");
            }

            return pendingDates;
        }

        /// <summary>
        /// The second call, with (false, true), runs only when the first call found uncertified
        /// days and the caller asked for a refresh, so an empty first result is never re-checked.
        /// </summary>
        private async Task UpdateCertificationCountAsync(bool refreshUncertifiedDays = false)
        {
            var uncertifiedDutyDays = await _certificationService.GetRecentUncertifiedDutyDays();

            if ((uncertifiedDutyDays?.Any() ?? false) && refreshUncertifiedDays)
            {
                // Re-fetch, with loading but disabled from cache
                uncertifiedDutyDays = await _certificationService.GetRecentUncertifiedDutyDays(false, true);
            }

            _uncertifiedLogsCount = uncertifiedDutyDays?.Count() ?? 0;
            // Despite its name, OnPropertyChanging raises the shared PropertyChanged event.
            OnPropertyChanging(nameof(UncertifiedLogsCount));
        }

        private async Task UpdateEditRequestCountAsync()
        {
            IEnumerable<IDriverLogEditRequestGroup> editRequests = null;
            // When no open requests are known yet, the count is published first from the call with
            // true and then again from the call with false, so listeners can be notified twice in
            // one refresh.
            if (_editRequestCount == 0)
            {
                editRequests = await _driverLogEditRequestService.GetAllEditRequestsAsync(true);
                RefreshEditRequestCount(editRequests);
            }

            editRequests = await _driverLogEditRequestService.GetAllEditRequestsAsync(false);
            RefreshEditRequestCount(editRequests);
        }

        private void RefreshEditRequestCount(IEnumerable<IDriverLogEditRequestGroup> editRequests)
        {
            // Counts requests with neither ApprovedOn nor RejectedOn set; a null list yields 0.
            _editRequestCount = editRequests?.Count(req => 
                !req.ApprovedOn.HasValue && !req.RejectedOn.HasValue) ?? 0;
            
            OnPropertyChanging(nameof(EditRequestCount));
        }

        private async Task UpdateDriveTimeAssignmentsAsync()
        {
            var driveTimeAssignments = await _driveTimeService.GetDriveTimeAssignmentsAsync();
            // Uses the same open test as edit requests: neither approved nor rejected.
            _driveTimeAssignmentsCount = driveTimeAssignments?.Count(assignment =>
            !assignment.ApprovedOn.HasValue && !assignment.RejectedOn.HasValue) ?? 0;
            OnPropertyChanging(nameof(DriveTimeAssignmentsCount));
        }

        private async Task UpdateUnassignedDriveTimeAsync()
        {
            // Without a current vehicle, the count is forced to 0 and still announced, so it never
            // keeps a value from an earlier vehicle.
            if (_vehicleContextService?.CurrentVehicle != null)
            {
                var unassignedDriveTime = await _unassignedDriveTimeService
                    .GetUnassignedOperationRecords(_vehicleContextService.CurrentVehicle);
                // Only records whose AssignmentStatus is Pending are counted.
                _unassignedDriveTimeCount = unassignedDriveTime?.Count(driveTime => driveTime.AssignmentStatus == Common.Enums.AssetOperationTimeAssignmentStatus.Pending) ?? 0;
                OnPropertyChanging(nameof(UnassignedDriveTimeCount));
            }
            else
            {
                _unassignedDriveTimeCount = 0;
                OnPropertyChanging(nameof(UnassignedDriveTimeCount));
            }
        }

        /// <summary>
        /// The sender is whichever instance ran the update, not necessarily the instance the
        /// handler subscribed through.
        /// </summary>
        private void OnPropertyChanging(string propertyName)
        {
            _commonPropertyChangedEvent
                ?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
