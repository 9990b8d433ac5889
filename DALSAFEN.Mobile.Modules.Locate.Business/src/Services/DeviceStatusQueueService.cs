/*
 * Keeps a local queue of device statuses and uploads it oldest first. Enqueueing builds a status,
 * either from raw readings through the builder factory or from a given one, and saves it through a
 * local command handler. UploadAsync reads the whole queue, sorts it by timestamp and uploads one
 * status at a time through the online handler. After each success it removes that status locally
 * and, unless the status is Moving, records it as the last uploaded one. It stops at the first
 * failed upload, so the rest stay queued for the next call, and a semaphore lets only one upload
 * run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Builders;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    public class DeviceStatusQueueService : IDeviceStatusQueueService
    {
        private ILocalCommandHandler<ISaveDeviceStatusCommand> _localStatusSaveHandler;
        private ILocalQueryHandler<IGetDeviceStatus, IEnumerable<IDeviceStatus>> _localStatusQueryHandler;
        private IOnlineCommandHandler<ISaveDeviceStatusCommand> _onlineUploadStatusCommandHandler;
        private ILocalCommandHandler<IRemoveDeviceStatusCommand> _localRemoveCommandHandler;
        private IDeviceStatusBuilderFactory _deviceStatusBuilderFactory;
        private ILocalCommandHandler<ISaveLastUploadedMovementDeviceStatus> _localSaveLastUploadedMovementDeviceStatus;
        public DeviceStatusQueueService(ILocalCommandHandler<ISaveDeviceStatusCommand> localStatusSaveHandler,
                                        ILocalQueryHandler<IGetDeviceStatus, IEnumerable<IDeviceStatus>> localQueryHandler,
                                        IOnlineCommandHandler<ISaveDeviceStatusCommand>  onlineUploadStatusCommandHandler,
                                        ILocalCommandHandler<IRemoveDeviceStatusCommand> localRemoveCommandHandler,
                                        IDeviceStatusBuilderFactory deviceStatusBuilderFactory,
                                        ILocalCommandHandler<ISaveLastUploadedMovementDeviceStatus> localSaveLastUploadedDeviceStatus)
        {
            _localStatusSaveHandler = localStatusSaveHandler;
            _localStatusQueryHandler = localQueryHandler;
            _onlineUploadStatusCommandHandler = onlineUploadStatusCommandHandler;
            _localRemoveCommandHandler = localRemoveCommandHandler;
            _deviceStatusBuilderFactory = deviceStatusBuilderFactory;
            _localSaveLastUploadedMovementDeviceStatus = localSaveLastUploadedDeviceStatus;
        }

        /// <summary>
        /// Null isMoving becomes Uncertain; the other readings are copied as given, with no unit
        /// conversion. Saving goes through the IDeviceStatus overload, so both overloads share one
        /// path.
        /// </summary>
        public Task EnqueueStatusForUpload(double latitude, double longitude, DateTimeOffset timestamp, double? headingInDegrees, 
            double? speedInMph, double? horizontalAccuracyInFeet, double? altitudeInFeet, double? verticalAccuracyInFeet, MovingState? isMoving)
        {
            var domainLocation = new DomainDeviceStatus()
            {
                Accuracy = horizontalAccuracyInFeet,
                Altitude = altitudeInFeet,
                Heading = headingInDegrees,
                Latitude = latitude,
                Longitude = longitude,
                Moving = isMoving ?? MovingState.Uncertain,
                Speed = speedInMph,
                Timestamp = timestamp,
                VerticalAccuracy = verticalAccuracyInFeet
            };

            var deviceStatus = _deviceStatusBuilderFactory.GetBuilder()
                                                          .WithLocation(domainLocation)
                                                          .ToDeviceStatus();

            return EnqueueStatusForUpload(deviceStatus);
        }

        /// <summary>
        /// Only saves locally; nothing is uploaded until UploadAsync runs. A null status is passed
        /// on to the save handler, and the log line tolerates it.
        /// </summary>
        public async Task EnqueueStatusForUpload(IDeviceStatus status)
        {
            var command = new SaveCommand(status);

            await _localStatusSaveHandler.HandleAsync(command);
            Log.Debug($"Queued status for {status?.Timestamp} into database");
        }

        /// <summary>
        /// StatusRequest carries no filter, so this asks the local handler for every queued status.
        /// </summary>
        public Task<IEnumerable<IDeviceStatus>> GetQueuedStatusList()
        {
            return _localStatusQueryHandler.HandleAsync(new StatusRequest());
        }

        /// <summary>
        /// Static, so every instance of this class shares it; with a count of 1, one upload runs at
        /// a time.
        /// </summary>
        private static SemaphoreSlim _finishedUploading = new SemaphoreSlim(1, 1);
        public async Task UploadAsync()
        {
            var enteredSemaphore = false;
            try
            {
                // Used only for logging; the count can change before WaitAsync runs.
                if (_finishedUploading.CurrentCount == 0)
                {
                    Log.Verbose("DeviceStatusQueueService.UploadAsync - Waiting for existing upload process to end");
                }

                // wait for existing upload process to end, with timeout (in case current upload process
                // stopped w/o releasing); after a timeout the upload runs without holding the semaphore
                enteredSemaphore = await _finishedUploading.WaitAsync(TimeSpan.FromMinutes(2));

                Log.Verbose("DeviceStatusQueueService.UploadAsync - Starting upload process");

                Log.Verbose("DeviceStatusQueueService - About to query GetQueuedStatusList()");
                // A null query result gives a null list and falls to the "no records" branch.
                var statusList = (await GetQueuedStatusList())?.ToList();
                if (statusList?.Any() == true)
                {
                    Log.Verbose("DeviceStatusQueueService.UploadAsync() - sorting queued location data");

                    // Sorts oldest first, and a null entry compares as MinValue, so it goes first.
                    // Example: entries at 10:05, null and 10:01 become null, 10:01, 10:05.
                    statusList.Sort((a, b) => DateTimeOffset.Compare(a?.Timestamp ?? DateTimeOffset.MinValue, b?.Timestamp ?? DateTimeOffset.MinValue));

                    Log.Debug($"DeviceStatusQueueService.UploadAsync() found {statusList.Count()} sorted records queued");

                    // Seeded as success so the loop runs at least once. The loop ends when the
                    // list is empty or an upload fails.
                    IOnlineResult upload = Shared.Mobile.Framework.Common.Commands.OnlineResult.Success(null);
                    // Example: with A, B and C queued and B's upload failing, A is uploaded and
                    // removed, B fails, the loop exits, and B and C stay stored for the next call.
                    while (statusList.Any() && upload.IsSuccessful)
                    {
                        var oldestStatus = statusList.FirstOrDefault();

                        Log.Verbose($"About to upload location data for {oldestStatus.Timestamp:MM/dd HH:mm:ss.fff} UTC");

                        upload = await _onlineUploadStatusCommandHandler.HandleAsync(new SaveCommand(oldestStatus));

                        if (upload.IsSuccessful)
                        {
                            Log.Verbose($"Uploaded status for {oldestStatus.Timestamp:MM/dd HH:mm:ss.fff} UTC {oldestStatus.Moving}");
                            // Removal happens only after a successful upload. If the process stops
                            // between the two steps, the status is still stored and is sent again
                            // on the next run.
                            await _localRemoveCommandHandler.HandleAsync(new RemoveCommand(oldestStatus));

                            // Stationary or Uncertain statuses, or any other state except Moving,
                            // are saved as the last uploaded status.
                            if (oldestStatus.Moving != MovingState.Moving) // if tracked by activity recognition api, torn down in ActivityReceiver.cs (Android) or ActivityManagerUtility.cs (iOS)
                            {
                                await _localSaveLastUploadedMovementDeviceStatus.HandleAsync(new SaveUploadHistoryCommand(oldestStatus));
                            }

                            // Drops the head that was just uploaded, so the next pass takes the
                            // next-oldest status.
                            statusList = statusList.Skip(1).ToList();
                        }
                        else
                        {
                            // The status is not removed, and the loop exits because
                            // upload.IsSuccessful is now false.
                            Log.Verbose($"Failed to upload status for {oldestStatus.Timestamp:MM/dd HH:mm:ss.fff} UTC {oldestStatus.Moving}");
                        }
                    }
                }
                else
                {    
                    Log.Debug("Device.StatusQueueService.UploadAsync() - found no records to upload");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller's task completes normally and
                // anything not yet removed stays queued.
                Log.Error(ex);
            }
            finally
            {
                // Runs on every path, including exceptions, so the next upload is not blocked; only a
                // caller that entered releases, so a timed-out one cannot free another's slot.
                if (enteredSemaphore)
                {
                    finishUpload(); // uses semaphore to allow additional uploads
                }
            }
        }

        /// <summary>
        /// Call only after a successful WaitAsync. The semaphore's maximum is 1, so an extra
        /// Release would throw SemaphoreFullException.
        /// </summary>
        private void finishUpload()
        {
            _finishedUploading.Release();
            Log.Verbose($"DeviceStatusQueueService.UploadAsync() - Complete");
        }

        /// <summary>
        /// Nothing is downloaded; the task is already complete.
        /// </summary>
        public Task DownloadAsync()
        {
            return Task.CompletedTask;
        }

        private class StatusRequest : IGetDeviceStatus
        {
        }

        private class SaveCommand : ISaveDeviceStatusCommand
        {
            public IDeviceStatus DeviceStatus { get; set; }
            public SaveCommand(IDeviceStatus data)
            {
                DeviceStatus = data;
            }
         }

        /// <summary>
        /// DeviceStatuses exposes StatusList. UploadAsync uses the single-status constructor to
        /// remove one uploaded status at a time.
        /// </summary>
        private class RemoveCommand : IRemoveDeviceStatusCommand
        {
            public IEnumerable<IDeviceStatus> DeviceStatuses => StatusList;

            public List<IDeviceStatus> StatusList { get; set; } = new List<IDeviceStatus>();

            public RemoveCommand(IDeviceStatus singleStatus)
            {
                StatusList.Add(singleStatus);
            }
            public RemoveCommand(IEnumerable<IDeviceStatus> statusList)
            {
                StatusList.AddRange(statusList);
            }
        }

        /// <summary>
        /// Carries the status for the last-uploaded save in UploadAsync.
        /// </summary>
        private class SaveUploadHistoryCommand : ISaveLastUploadedMovementDeviceStatus
        {
            public IDeviceStatus DeviceStatus { get; set; }
            public SaveUploadHistoryCommand(IDeviceStatus status)
            {
                DeviceStatus = status;
            }
        }
    }
}
