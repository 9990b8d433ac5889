/*
 * Writes device status rows to SQLite and blocks until the insert finishes. The status comes
 * either from raw location readings or from an existing IDeviceStatus. Both overloads build a
 * DeviceStatus row, replace a null moving state with Unknown and insert through the connection
 * provider. Blocking on .Result and .Wait() means a failed connection or insert surfaces as an
 * AggregateException on the calling thread.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Builders;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Services
{
    class SynchronousDeviceStatusService : ISynchronousDeviceStatusService
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IDeviceStatusBuilderFactory _deviceStatusBuilderFactory;

        public SynchronousDeviceStatusService(
            IDbConnectionProvider dbConnectionProvider,
            IDeviceStatusBuilderFactory deviceStatusBuilderFactory)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _deviceStatusBuilderFactory = deviceStatusBuilderFactory;
        }

        /// <summary>
        /// Battery level and user id are not parameters. They come from a status object that the
        /// builder factory creates for each call.
        /// </summary>
        public void EnqueueStatusForUpload(
            double latitude,
            double longitude,
            DateTimeOffset timestamp,
            double? headingInDegrees,
            double? speedInMph,
            double? horizontalAccuracyInFeet,
            double? altitudeInFeet,
            double? verticalAccuracyInFeet,
            MovingState? isMoving)
        {
            IDeviceStatus status = _deviceStatusBuilderFactory.GetBuilder().ToDeviceStatus();

            // Values are stored as given, with no unit conversion: horizontal accuracy in feet
            // goes into Accuracy, and speed in mph goes into Speed. A null isMoving is written as
            // (int?)MovingState.Unknown, so this path never stores a null Moving.
            TableModels.DeviceStatus deviceStatus = new TableModels.DeviceStatus()
            {
                Accuracy = horizontalAccuracyInFeet,
                Altitude = altitudeInFeet,
                BatteryPercent = status.BatteryPercent,
                Heading = headingInDegrees,
                Latitude = latitude,
                Longitude = longitude,
                Moving = (int?)(isMoving ?? MovingState.Unknown),
                Speed = speedInMph,
                Timestamp = timestamp,
                UserId = status.UserId,
                VerticalAccuracy = verticalAccuracyInFeet
            };

            // Waiting on the connection (which creates the tables on first use) and on InsertAsync
            // blocks the calling thread for the whole insert.
            _dbConnectionProvider.GetConnectionAsync().Result.InsertAsync(deviceStatus).Wait();
        }

        /// <summary>
        /// Copies the fields of an existing status into a new row. Its Id is not copied, so the row
        /// starts with Id 0. A null Moving again becomes Unknown.
        /// </summary>
        public void EnqueueStatusForUpload(IDeviceStatus status)
        {
            TableModels.DeviceStatus deviceStatus = new TableModels.DeviceStatus()
            {
                Accuracy = status.Accuracy,
                Altitude = status.Altitude,
                BatteryPercent = status.BatteryPercent,
                Heading = status.Heading,
                Latitude = status.Latitude,
                Longitude = status.Longitude,
                Moving = (int?)(status.Moving ?? MovingState.Unknown),
                Speed = status.Speed,
                Timestamp = status.Timestamp,
                UserId = status.UserId,
                VerticalAccuracy = status.VerticalAccuracy
            };

            // Same blocking insert as the other overload.
            _dbConnectionProvider.GetConnectionAsync().Result.InsertAsync(deviceStatus).Wait();
        }
    }
}
