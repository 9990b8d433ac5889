using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Models
{
    /// <summary>
    /// The pairing status kept in the app properties under this type's full name.
    /// </summary>
    internal class DomainEnrollmentPairStatus : IEnrollmentPairStatus
    {
        public string DeviceId { get; set; }

        public bool? PairedStatus { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }
}
