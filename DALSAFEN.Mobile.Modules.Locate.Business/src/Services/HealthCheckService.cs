/*
 * Uploads a device health snapshot to the server at most about once per upload interval, and
 * records locally when an upload succeeded. UploadAsync reads the last stored health check and the
 * last uploaded movement status. Only when neither is recent does it build a device status with a
 * fresh or last known location, wrap it in a HealthCheck and send it online. After a successful
 * upload, the snapshot is stamped with the upload time and saved locally, and later calls read
 * that stamp to decide whether enough time has passed. DownloadAsync does nothing.
 */
using System;
using System.Threading.Tasks;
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
    internal class HealthCheckService : IHealthCheckService
    {
        /// <summary>
        /// Both timestamps are measured against this interval. A health upload 20 hours ago gives
        /// 20 &lt; 23.9 and skips the upload; one 24 hours ago lets it proceed, provided the
        /// movement status is also old.
        /// </summary>
        private static readonly TimeSpan _uploadInterval = TimeSpan.FromHours(23.9);
        private ILocalCommandHandler<IUpdateHealthCheckCommand> _localUpdateHealthHandler;
        private ILocalQueryHandler<IGetHealthCheck, IHealthCheck> _localHealthQueryHandler;
        /// <summary>
        /// Queried with a HealthQuery as well; the Timestamp of the returned status counts as a
        /// recent upload.
        /// </summary>
        private readonly ILocalQueryHandler<IQuery, IDeviceStatus> _localLastMovementStatusUploadedQueryHandler;
        private IOnlineCommandHandler<IUpdateHealthCheckCommand> _onlineUploadHealthCommandHandler;
        private IDeviceStatusBuilderFactory _statusBuilderFactory;
        private ILocationSourceService _locationSourceService;

        public HealthCheckService(ILocalCommandHandler<IUpdateHealthCheckCommand> localUpdateHealthHandler,
            ILocalQueryHandler<IGetHealthCheck, IHealthCheck> localHealthQueryHandler,
            ILocalQueryHandler<IQuery, IDeviceStatus> localLastMovementStatusUploadedQueryHandler,
            IOnlineCommandHandler<IUpdateHealthCheckCommand> onlineUploadHealthCommandHandler,
            IDeviceStatusBuilderFactory statusBuilderFactory,
            ILocationSourceService locationSourceService)
        {
            _localUpdateHealthHandler = localUpdateHealthHandler;
            _localHealthQueryHandler = localHealthQueryHandler;
            _localLastMovementStatusUploadedQueryHandler = localLastMovementStatusUploadedQueryHandler;
            _onlineUploadHealthCommandHandler = onlineUploadHealthCommandHandler;
            _statusBuilderFactory = statusBuilderFactory;
            _locationSourceService = locationSourceService;
        }

        public Task DownloadAsync()
        {
            // No data is pulled from the server; the task completes immediately.
            return Task.CompletedTask;
        }

        public async Task UploadAsync()
        {
            var last = await _localHealthQueryHandler?.HandleAsync(new HealthQuery());
            var lastMovingSituation = await _localLastMovementStatusUploadedQueryHandler?.HandleAsync(new HealthQuery());
            DateTimeOffset currentTime = DateTimeOffset.Now;
            // A missing record or a null LastUploadedTimestamp counts as not recent.
            var uploadedEnoughRecently = last?.LastUploadedTimestamp != null &&
                currentTime - last.LastUploadedTimestamp < _uploadInterval;
            currentTime = DateTimeOffset.Now;
            var movementUploadedEnoughRecently = lastMovingSituation?.Timestamp != null &&
                    currentTime - lastMovingSituation.Timestamp < _uploadInterval;

            // Both must be stale, so a recent movement-status upload alone is enough to suppress
            // the health upload.
            if (!uploadedEnoughRecently && !movementUploadedEnoughRecently)
            {
                var builder = _statusBuilderFactory.GetBuilder();
                // A manual refresh is tried first. If it yields null, the last known location is
                // used, which may itself be null and is passed to the builder as is.
                var location = await _locationSourceService.ManualRefresh();
                if (location == null)
                {
                    location = await _locationSourceService.GetLastLocation();
                }
                builder.WithLocation(location);

                // The new snapshot's LastUploadedTimestamp stays null until the server accepts it.
                var current = new HealthCheck(builder.ToDeviceStatus());
                var result = await _onlineUploadHealthCommandHandler?.HandleAsync(new UpdateHealthCommand(current));
                // A null or unsuccessful result saves nothing locally, so the next UploadAsync
                // call tries again.
                if (result?.IsSuccessful ?? false)
                {
                    // Stamped after the upload succeeds; this local record is what the recency
                    // check reads on the next call.
                    current.LastUploadedTimestamp = DateTimeOffset.Now;
                    await _localUpdateHealthHandler?.HandleAsync(new UpdateHealthCommand(current));
                }
            }
        }

        private class HealthCheck : IHealthCheck
        {
            public HealthCheck(IDeviceStatus status)
            {
                // A null status leaves every property at its default: zero coordinates, UserId 0
                // and default timestamps.
                if (status != null)
                {
                    this.Accuracy = status.Accuracy;
                    this.Altitude = status.Altitude;
                    this.BatteryPercent = status.BatteryPercent;
                    this.Heading = status.Heading;
                    this.LastLocationTimestamp = status.Timestamp;
                    this.Latitude = status.Latitude;
                    this.Longitude = status.Longitude;
                    this.Moving = status.Moving;
                    this.Speed = status.Speed;
                    // The creation time of the snapshot, separate from LastLocationTimestamp,
                    // which comes from the status.
                    this.Timestamp = DateTimeOffset.Now;
                    this.UserId = status.UserId;
                    this.VerticalAccuracy = status.VerticalAccuracy;
                }
            }
            public DateTimeOffset LastLocationTimestamp { get; set; }
            public DateTimeOffset? LastUploadedTimestamp { get; set; }
            public DateTimeOffset Timestamp { get; set; }
            public double? Accuracy { get; set; }
            public double? Altitude { get; set; }
            public double? Heading { get; set; }
            public double Longitude { get; set; }
            public double Latitude { get; set; }
            public double? Speed { get; set; }
            public bool Uploaded { get; set; }
            public double? VerticalAccuracy { get; set; }
            public MovingState? Moving { get; set; }
            public int? BatteryPercent { get; set; }
            public int UserId { get; set; }
        }

        private class UpdateHealthCommand : IUpdateHealthCheckCommand
        {
            public UpdateHealthCommand(IHealthCheck data)
            {
                Health = data;
            }
            public IHealthCheck Health { get; set; }
        }

        /// <summary>
        /// An empty query that carries no filter values.
        /// </summary>
        private class HealthQuery : IGetHealthCheck
        {

        }
    }
}
