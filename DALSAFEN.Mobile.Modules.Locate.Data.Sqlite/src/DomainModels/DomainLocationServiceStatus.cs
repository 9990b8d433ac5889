/*
 * Wraps a stored location service status row as an ILocationServiceStatus. Its Id is the value the
 * remove handler matches on when deleting rows.
 */
using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels
{
    internal class DomainLocationServiceStatus : ILocationServiceStatus
    {
        public int Id { get; set; }

        public bool ServiceEnabled { get; set; }

        public bool FullPermissionGiven { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public DateTimeOffset? UploadedTimestamp { get; set; }

        public int BatteryLevel { get; set; }

        /// <summary>
        /// The constructor does not set this. The query handler assigns it after construction, so
        /// an instance built directly has a null Location.
        /// </summary>
        public ILocation Location { get; set; }

        public DomainLocationServiceStatus(LocationServiceStatus source)
        {
            Id = source.Id;
            ServiceEnabled = source.ServiceEnabled;
            FullPermissionGiven = source.FullPermissionGiven;
            Timestamp = source.Timestamp;
            UploadedTimestamp = source.UploadedTimestamp;
            // A null BatteryPercent becomes 0.
            BatteryLevel = source.BatteryPercent.GetValueOrDefault();
        }
    }
}
