/*
 * Holder for one operator edit group: the group Guid, an optional driver log id, the operator id,
 * and sets of entry ids that were modified, deleted, inserted or original. The collections have no
 * initial value and stay null until set.
 */
using System;
using System.Collections.Generic;
using Common = DALSAFEN.Mobile.Modules.HoursOfService.Common;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainOperatorEdit : Common.Models.IOperatorEdit
    {
        public Guid EditGroupId { get; set; }
        public int? DriverLogId { get; set; }
        public IEnumerable<Guid> ModifiedEntryIds { get; set; }
        public IEnumerable<Guid> DeletedEntryIds { get; set; }
        public IEnumerable<Guid> InsertedEntryIds { get; set; }
        public IEnumerable<Guid> OriginalEntryIds { get; set; }
        public int OperatorID { get; set; }
    }
}
