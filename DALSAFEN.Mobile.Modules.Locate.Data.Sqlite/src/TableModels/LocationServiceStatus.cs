/*
 * Device status row extended with flags for service enablement and full permission, and an
 * optional upload time.
 */
using SQLite;
using System;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels
{
    class LocationServiceStatus : DeviceStatus
    {
        public bool ServiceEnabled { get; set; }

        public bool FullPermissionGiven { get; set; }

        public DateTimeOffset? UploadedTimestamp { get; set; }
    }
}
