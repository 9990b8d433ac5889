/*
 * Describes one duty exception mode with its display name, comment requirement, optional drive and
 * shift limit offsets and a flag for bypassing the shift rest break.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainExceptionMode : IHosRuleException
    {
        /// <summary>
        /// Leaves ExceptionMode null and ExceptionTypeId at 0.
        /// </summary>
        internal DomainExceptionMode()
        { }

        internal DomainExceptionMode(HosDutyException mode)
        {
            ExceptionMode = mode;
            // The type id is the enum's integer value, and it is not kept in step if ExceptionMode
            // is later reassigned.
            ExceptionTypeId = (int) mode;
        }

        public int HOSExceptionModeId { get; set; }

        public string DisplayName { get; set; }

        public bool ClaimCommentRequired { get; set; }

        public TimeSpan? DriveTimeLimitOffset { get; set; }

        public TimeSpan? ShiftTimeLimitOffset { get; set; }

        public bool BypassShiftRestBreak { get; set; }

        public HosDutyException? ExceptionMode { get; set; }

        public int ExceptionTypeId { get; set; }
    }
}
