/*
 * Keeps the current driver's log edit request groups in step between the local store and the
 * server, and applies the driver's approve and reject decisions. GetAllEditRequestsAsync first
 * uploads local status changes that are not yet synced. It then downloads the last MaxHistoryAge
 * of groups, saves them locally and marks new ones as received. It records the refresh time under
 * one properties key, which throttles later downloads to one per MinimumRefreshInterval. Approve
 * and reject send the new status online first and change local state only when that upload
 * succeeds. PurgeHistory and UploadAndDownloadAsync reuse the same history window and sync path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Services;
using CommonModels = DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DriverLogEditRequestService : IDriverLogEditRequestService, IPurgeHistoryService
    {
        /// <summary>
        /// Properties key under which the time of the last successful download is stored;
        /// GetAllEditRequestsAsync reads it to throttle and writes it after a successful download.
        /// </summary>
        private const string LAST_REFRESH_KEY = "DALSAFEN.Mobile.Modules.HoursOfService.Business.Services.DriverLogEditRequestService";
        /// <summary>
        /// About six months, used both as the download window and as the purge cutoff, so purged
        /// data falls outside what a refresh would download again.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(183);
        /// <summary>
        /// Shortest gap between two server refreshes; calls inside the gap serve only local data.
        /// </summary>
        public TimeSpan MinimumRefreshInterval { get; set; } = TimeSpan.FromSeconds(20);

        private readonly IDriverContextService _driverContextService;
        private readonly IDriverLogService _driverLogService;
        private readonly ICommandQueryRunner _runner;
        private readonly IDutyDayService _dutyDayService;
        private readonly Shared.Mobile.Framework.Common.Services.IApplicationPropertiesManager<DateTimeOffset?> _propertiesManager;
        
        public DriverLogEditRequestService(IDriverContextService driverContextService, 
            IDriverLogService driverLogService, 
            ICommandQueryRunner runner,
            IDutyDayService dutyDayService,
            Shared.Mobile.Framework.Common.Services.IApplicationPropertiesManager<DateTimeOffset?> propertiesManager)
        {
            _driverContextService = driverContextService;
            _driverLogService = driverLogService;
            _runner = runner;
            _dutyDayService = dutyDayService;
            _propertiesManager = propertiesManager;
        }

        public async Task<IEnumerable<CommonModels.IDriverLogEditRequestGroup>> GetAllEditRequestsAsync(bool localOnly = false)
        {
            // With no current driver, an empty sequence is returned and neither the store nor the
            // server is touched.
            if (_driverContextService?.CurrentDriver != null)
            {
                // If nothing is stored, the null-conditional makes nextRefresh null, and the
                // lifted comparison below is false, so the first call always downloads. Example:
                // last refresh 12:00:00 plus 20 s gives 12:00:20, so a call at 12:00:10 is too
                // soon.
                var nextRefresh = _propertiesManager.Load(LAST_REFRESH_KEY)?.Add(MinimumRefreshInterval);
                var tooSoon = nextRefresh > DateTimeOffset.Now;

                // This branch only logs; with localOnly set, both this branch and the sync are
                // skipped.
                if (!localOnly && tooSoon)
                {
                    Log.Debug($"{nameof(DriverLogEditRequestService)}.{nameof(GetAllEditRequestsAsync)}() - last refresh was recent, skipping download");
                }

                if (!localOnly && !tooSoon)
                {
                    // Pending local decisions are uploaded before the download, so the server sees
                    // them before its copy is fetched and saved.
                    var localGroups = await _runner.HandleLocalQueryByUserAsync<IEnumerable<CommonModels.IDriverLogEditRequestGroup>>(_driverContextService?.CurrentDriver);
                    foreach (var editRequest in localGroups.Where(x => x.IsSynced == false))
                    {
                        var uploadResult = await _runner.HandleOnlineCommand(new SaveDriverLogEditRequestStatusCommand()
                        {
                            Id = editRequest.Id,
                            AcknowledgedOn = editRequest.AcknowledgedOn,
                            ApprovedOn = editRequest.ApprovedOn,
                            ReceivedOn = editRequest.ReceivedOn,
                            RejectedOn = editRequest.RejectedOn
                        });
                        // A failed or null result leaves the group unsynced, so it is tried again
                        // on the next refresh that passes the throttle.
                        if(uploadResult?.IsSuccessful ?? false)
                        {
                            await _runner.HandleLocalCommand(new MarkDriverLogEditRequestAsSyncedCommand
                            {
                                EditRequestGroup = editRequest
                            });
                        }
                    }

                    // Example: with the default 183 days, the query covers from 183 days ago up to
                    // now.
                    var fromDate = DateTimeOffset.Now.Subtract(MaxHistoryAge);
                    var toDate = DateTimeOffset.Now;

                    // The operator id falls back to 0 when the driver has no id.
                    var downloadResult = await _runner.HandleOnlineQuery<TimeRangeWithOperatorQuery, IEnumerable<CommonModels.IDriverLogEditRequestGroup>>(new TimeRangeWithOperatorQuery(fromDate, toDate, _driverContextService?.CurrentDriver?.Id ?? 0));

                    // On a failed download neither the local save nor the timestamp update
                    // happens, so the next call retries at once instead of waiting out the
                    // interval.
                    if (downloadResult?.IsSuccessful ?? false)
                    {
                        await _runner.HandleLocalSaveCommandForUserAsync<IEnumerable<CommonModels.IDriverLogEditRequestGroup>>(downloadResult.Result, _driverContextService?.CurrentDriver);

                        // Mark as received
                        foreach (var editRequest in downloadResult.Result ?? Enumerable.Empty<CommonModels.IDriverLogEditRequestGroup>())
                        {
                            // Only downloaded groups the server has not yet seen as received get a
                            // local Receive update stamped with now.
                            if (editRequest.ReceivedOn == null)
                            {
                                await MarkAsReceived(editRequest);
                            }
                        }

                        // The throttle timestamp depends only on the download succeeding; failed
                        // status uploads above do not hold it back.
                        await _propertiesManager.SaveAsync(LAST_REFRESH_KEY, DateTimeOffset.Now);
                    }
                }

                // The result always comes from the local store, whether the refresh was skipped,
                // failed or succeeded.
                return await _runner.HandleLocalQueryByUserAsync<IEnumerable<CommonModels.IDriverLogEditRequestGroup>>(_driverContextService?.CurrentDriver);
            }

            return Enumerable.Empty<CommonModels.IDriverLogEditRequestGroup>();
        }
        
        public async Task<bool> RejectRequestGroupAsync(CommonModels.IDriverLogEditRequestGroup editRequestGroup)
        {
            // The command copies the group, then forces the rejection state: no approval time, and
            // rejection at now.
            var uploadResult = await _runner.HandleOnlineCommand(new SaveDriverLogEditRequestStatusCommand(editRequestGroup)
            {
                ApprovedOn = null,
                RejectedOn = DateTimeOffset.Now
            });

            // Local rejection happens only after the server accepted it; otherwise nothing changes
            // locally and false is returned.
            if(uploadResult?.IsSuccessful ?? false)
            {
                await _driverLogService.RejectEditRequest(editRequestGroup);

                await _runner.HandleLocalCommand(new UpdateDriverLogEditRequestStatusCommand()
                {
                    EditRequestId = editRequestGroup.Id,
                    Operation = RequestUpdateOperation.Reject,
                    Timestamp = DateTimeOffset.Now
                });
            }

            return uploadResult?.IsSuccessful ?? false;
        }

        public async Task<CommonModels.OfficeRequestUploadResult> ApproveRequestGroupAsync(CommonModels.IDriverLogEditRequestGroup editRequestGroup)
        {
            // These locals are set inside the callback and read after AcceptEditRequest returns to
            // build the result.
            Shared.Mobile.Framework.Common.Commands.IOnlineResult uploadResult = null;
            var uploadOk = false;
            var wasObsolete = false;
            var hadConflicts = false;

            // AcceptEditRequest calls back with whether the edits validated; the callback returns
            // uploadOk to it.
            await _driverLogService.AcceptEditRequest(editRequestGroup, async (validated) =>
            {
                if(validated)
                {
                    Log.Info($"DriverLogEditRequestService | Approving Edit request for {editRequestGroup?.LogStartedOn} [{editRequestGroup?.Id}]");
                        uploadResult = await _runner.HandleOnlineCommand(new SaveDriverLogEditRequestStatusCommand(editRequestGroup)
                        {
                            ApprovedOn = DateTimeOffset.Now,
                            RejectedOn = null
                        });

                    if(uploadResult?.IsSuccessful ?? false)
                    {
                        uploadOk = true;
                        // Entries without a motor carrier take the current one, which may itself
                        // be null.
                        foreach (var editEntry in editRequestGroup.Entries.Where(n => n.MotorCarrierId == null))
                        {
                            editEntry.MotorCarrierId = _driverContextService?.CurrentMotorCarrier?.Id;
                        }

                        await _runner.HandleLocalCommand(new UpdateDriverLogEditRequestStatusCommand()
                        {
                            EditRequestId = editRequestGroup.Id,
                            Operation = RequestUpdateOperation.Approve,
                            Timestamp = DateTimeOffset.Now
                        });

                        if(editRequestGroup.LogStartedOn != null)
                        {
                            // Date drops the time of day before the cast, so a log started at
                            // 14:30 updates shipping documents for 00:00 of that day.
                            await _dutyDayService.UpdateShippingDocumentsAsync((DateTimeOffset)editRequestGroup.LogStartedOn.Value.Date, editRequestGroup.NewShippingNumber);
                        }
                    }
                    else if (uploadResult?.IsSuccessful == false)
                    {
                        // A failed upload that still carries a result is reported as obsolete; a
                        // failure with no result sets neither flag.
                        if (uploadResult?.Result is not null)
                        {
                            wasObsolete = true;
                        }
                    }
                }
                else
                {
                    // Validation failed, so nothing is uploaded and uploadResult stays null.
                    hadConflicts = true;
                }

                return uploadOk;
            });
            
            // A result that is not an IOfficeRequest, or a missing upload, becomes null in the
            // returned object.
            return new CommonModels.OfficeRequestUploadResult(uploadResult?.Result as CommonModels.IOfficeRequest, wasObsolete, uploadOk, hadConflicts);
        }

        /// <summary>
        /// Local update only, with no server call.
        /// </summary>
        public Task MarkAsReceived(CommonModels.IDriverLogEditRequestGroup group)
        {
            return _runner.HandleLocalCommand(new UpdateDriverLogEditRequestStatusCommand()
            { 
                EditRequestId = group.Id,
                Operation = RequestUpdateOperation.Receive,
                Timestamp = DateTimeOffset.Now
            });
        }

        public Task MarkAsAcknowledged(CommonModels.IDriverLogEditRequestGroup group)
        {
            return _runner.HandleLocalCommand(new UpdateDriverLogEditRequestStatusCommand()
            {
                EditRequestId = group.Id,
                Operation = RequestUpdateOperation.Acknowlegde,
                Timestamp = DateTimeOffset.Now
            });
        }

        public Task PurgeHistory()
        {
            // Deletes local groups older than the same cutoff that bounds the download window.
            return _runner.PurgeLocalUserDataOlderThanAsync<CommonModels.IDriverLogEditRequestGroup>(null,
                DateTimeOffset.Now.Subtract(MaxHistoryAge));
        }

        public Task UploadAndDownloadAsync()
        {
            // Runs a full refresh with localOnly false, so it is still subject to the refresh
            // throttle.
            return GetAllEditRequestsAsync();
        }
    }
}
