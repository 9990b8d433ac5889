/*
 * Maps a SQLite table of duty exceptions claimed by operators, keyed by an auto-incremented Id.
 * Only the stored columns survive a save and load; the two [Ignore] members do not.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class ClaimedShiftDutyExceptionRecord : ILocalClaimedShiftDutyException
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid ExceptionId { get; set; }
        public string Annotation { get; set; }
        public int OperatorId { get; set; }
        public bool IsSynced { get; set; }
        public int ExceptionTypeId { get; set; }

        /// <summary>
        /// Computed on each read by casting ExceptionTypeId. Any stored integer converts, so the
        /// value is never null, even when it matches no defined enum member.
        /// </summary>
        [Ignore]
        public HosDutyException? ExceptionMode => (HosDutyException)ExceptionTypeId;

        [Ignore]
        public IHosRuleException Exception { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
