/*
 * Timestamped pairing state for one device, with a nullable paired flag.
 */
using System;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface IEnrollmentPairStatus
    {
        string DeviceId { get; }
        bool? PairedStatus { get; }
        DateTimeOffset Timestamp { get; }
    }
}
