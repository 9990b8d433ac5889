/*
 * Keeps claimed duty exceptions in step between the local store and the server. After a login with
 * hours-of-service access, DownloadAsync pulls server claims from the start of a recent period and
 * saves them locally already marked as synced. After each new claim, UploadAsync sends every
 * unsynced local record online and marks each successful one as synced. A static gate queues
 * overlapping uploads so each starts after the previous one ends or times out. The StartListening
 * methods must be called to wire these triggers. PurgeHistory drops local records older than
 * MaxHistoryAge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;

using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DutyExceptionSyncService : IDutyExceptionSyncService
    {
        /// <summary>
        /// Milliseconds, passed to Task.Delay: a queued upload waits at most 10,000 ms for the one
        /// before it.
        /// </summary>
        internal int MAX_UPLOAD_LOCK_DURATION = 10_000; // ~ 10 seconds

        /// <summary>
        /// Static, so uploads from all instances queue on the same gate.
        /// </summary>
        private static TaskCompletionSource<bool> _uploadInProgress = null;
        private readonly ICommandQueryRunner _runner = null;
        private readonly IDutyExceptionService _dutyExceptionService = null;
        private readonly IHosRulesService _hosRulesService = null;
        private readonly IDriverContextService _driverContextService = null;
        private readonly ISecurityContextAccessor _securityContextAccessor = null;
        
        /// <summary>
        /// Default 30 days. PurgeHistory removes records older than now minus this span.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(30);

        public DutyExceptionSyncService(ICommandQueryRunner runner,
                                        IDutyExceptionService dutyExceptionService,
                                        IHosRulesService hosRulesService,
                                        IDriverContextService driverContextService,
                                        ISecurityContextAccessor securityContextAccessor)
        {
            _runner = runner;
            _dutyExceptionService = dutyExceptionService;
            _hosRulesService = hosRulesService;
            _driverContextService = driverContextService;
            _securityContextAccessor = securityContextAccessor;
        }
        

        public void StartListeningForChanges()
        {
            // Every call adds another handler, so calling it twice would run two uploads per
            // claim.
            _dutyExceptionService.ExceptionClaimed += async (sender, e) => 
            { 
                await UploadAsync(); 
            };
        }

        public void StartListeningForLogin()
        {
            // Fires on every session change. It downloads only when a session is active and the
            // user has hours-of-service access, so a logout does nothing.
            async void logonEvent(object sender, EventArgs e)
            {
                if (_securityContextAccessor.IsActiveSession() && Common.Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
                {
                    await DownloadAsync();
                } 
            }
            _securityContextAccessor.ActiveSessionChanged += logonEvent;
        }

        [SuppressMessage("Redundancy", "RECS0165:Asynchronous methods should return a Task instead of void", Justification = "<Pending>")]
        public async Task DownloadAsync()
        {
            // Without a current driver, downloaded records would have no operator id to be stored
            // under, so nothing is fetched.
            if (_driverContextService?.CurrentDriver == null) return;

            try
            {
                // The period defaults to 8 days when there is no rule set or its WeekDurationDays
                // is null.
                int periodLimitDays = _hosRulesService.GetCurrentRuleSet()?.WeekDurationDays ?? 8;
                var start = DateTimeOffset.UtcNow.AddDays(-1 * periodLimitDays);
                // Cuts the time of day so the range starts at midnight. UtcNow has zero offset, so
                // at 15:30 UTC with 8 days the start is midnight UTC eight days earlier. Stop at
                // MaxValue leaves no upper bound.
                start = start.Subtract(start.TimeOfDay);
                var result = await _runner.HandleOnlineQuery<GetClaimedShiftDutyExceptionsQuery, 
                                                             IEnumerable<DALSAFEN.Shared.HoursOfService.Common.Models.IClaimedShiftDutyException>>
                                                             (new GetClaimedShiftDutyExceptionsQuery
                                                              {
                                                                  Start = start,
                                                                  Stop = DateTimeOffset.MaxValue
                                                              });
                if (result?.Result?.Any() == true)
                {
                    foreach (var exception in result.Result)
                    {
                        // The record is stored under the current driver's id, not one from the
                        // server. IsSynced true keeps UploadAsync from sending it back.
                        var saveCommand = new SaveClaimedShiftDutyExceptionCommand
                        {
                            ExceptionMode = (DALSAFEN.Shared.HoursOfService.Common.Enums.HosDutyException)exception.ExceptionTypeId,
                            OperatorId = _driverContextService?.CurrentDriver?.Id ?? default(int),
                            Timestamp = exception.Timestamp,
                            Annotation = exception.Annotation,
                            IsSynced = true
                        };

                        await _runner.HandleLocalCommand(saveCommand);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure ends the download with just a log entry. Records saved before the
                // failure stay saved.
                Log.Error(e);
            }
        }

        [SuppressMessage("Redundancy", "RECS0165:Asynchronous methods should return a Task instead of void", Justification = "This is intended to be an always on listener for changes")]
        public async Task UploadAsync()
        {
            // Reads the whole local history, because any record, however old, may still be
            // unsynced.
            var allExceptions = await _dutyExceptionService.GetClaimedShiftDutyExceptions(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);

            if (allExceptions == null) return;
            // With nothing unsynced, the call returns without touching the gate.
            if (allExceptions.Any(ex => !ex.IsSynced))
            {
                // Each call swaps in its own gate at once, so callers queue behind one another
                // and each waits only for the upload before it.
                var uploadInProgress = new TaskCompletionSource<bool>();
                var previousUpload = Interlocked.Exchange(ref _uploadInProgress, uploadInProgress);
                if (previousUpload != null && !previousUpload.Task.IsCompleted)
                {
                    // Whichever finishes first lets this call go on: the previous upload or the
                    // timeout.
                    await Task.WhenAny(previousUpload.Task, Task.Delay(MAX_UPLOAD_LOCK_DURATION));
                    // Reads again after waiting, because the previous upload may have marked some
                    // of these records as synced already.
                    allExceptions = await _dutyExceptionService.GetClaimedShiftDutyExceptions(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
                }
                var unsyncedExceptions = allExceptions.Where(ex => !ex.IsSynced);
                foreach (var exception in unsyncedExceptions)
                {
                    try
                    {
                        // Sends the claim with the operator id stored on the record, which may
                        // differ from the current driver.
                        var saveResult = await _runner.HandleOnlineCommand(new SaveClaimedShiftDutyExceptionCommand
                        {
                            Annotation = exception.Annotation,
                            OperatorId = exception.OperatorId,
                            Exception = exception.Exception,
                            ExceptionMode = exception.ExceptionMode,
                            Timestamp = exception.Timestamp
                        });
                        // A record is marked synced only after the server reports success. A
                        // failed or throwing item stays unsynced and is tried again on the next
                        // upload, while the loop goes on to the next record.
                        if (saveResult?.IsSuccessful == true)
                        {
                            await _runner.HandleLocalCommand(new MarkClaimedShiftDutyExceptionAsSyncedCommand(exception));
                            Log.Verbose($"Uploaded exception dated {exception.Timestamp} and marked as synced");
                            continue;
                        }

                        Log.Verbose($"Failed to upload exception dated {exception.Timestamp}");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "While uploading duty exceptions");
                    }
                }

                // Runs even if every item failed, which releases the caller waiting on this one.
                uploadInProgress.TrySetResult(true);
            }
        }

        public Task PurgeHistory()
        {
            // Uses local time minus MaxHistoryAge as the cutoff, and runs the same local purge
            // command as DutyExceptionService.PurgeHistoryBeforeAsync.
            return _runner.HandleLocalCommand(new PurgeClaimedShiftDutyExceptionCommand(DateTimeOffset.Now.Subtract(MaxHistoryAge)));
        }
    }
}
