/*
 * Health check is a device status plus the last location time and a nullable, settable last upload
 * time.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface IHealthCheck : IDeviceStatus
    {
        DateTimeOffset LastLocationTimestamp { get; }
        DateTimeOffset? LastUploadedTimestamp { get; set; }
    }
}
