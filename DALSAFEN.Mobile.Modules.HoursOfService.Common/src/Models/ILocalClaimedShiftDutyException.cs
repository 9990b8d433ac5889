using System;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Helper interface to expose info that we need 
    /// to persist in order to have a local record of what ExceptionClaim is in process
    /// without having to cache things like an entire object or an ExceptionId which won't
    /// wind up synching back in until after the exception is over (and thus irrelevant to record which one had have been
    /// claimed while covered by it)
    /// </summary>
    public interface ILocalClaimedShiftDutyException : IClaimedShiftDutyException, ISyncModel
    {
        /// <summary>
        /// Local record id. ExceptionId links the claim to the exception it was made under.
        /// </summary>
        int Id { get; }
        /// <summary>
        /// Guid of the claimed exception. OperatorId is the key for looking up the planned version.
        /// </summary>
        Guid ExceptionId { get; }

        /// <summary>
        /// The operator id for which is was claimed.
        /// This is how we query for the planned version
        /// of the exception we also need to look up so that
        /// we can get the exception properties for EndDateTime because
        /// we need to know what STUFF is claimed
        /// </summary>
        int OperatorId { get; }
    }
}
