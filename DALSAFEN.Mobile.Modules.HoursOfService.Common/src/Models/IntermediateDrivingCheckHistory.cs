using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// The driver last checked for intermediate driving logs, and when.
    /// </summary>
    public class IntermediateDrivingCheckHistory
    {
        public int? LastDriverCheckedForIntermediateDriving { get; set; }
        public DateTimeOffset LastCheckForIntermediateDriving { get; set; }
    }
}
