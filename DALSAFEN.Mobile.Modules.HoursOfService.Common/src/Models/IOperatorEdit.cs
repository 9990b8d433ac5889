using System;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Describes one edit as sets of entry ids grouped under EditGroupId. An id should appear in
    /// only the set that matches its action.
    /// </summary>
    public interface IOperatorEdit
    {
        /// <summary>
        /// Used for any backend table that needs the ability to search the operator's edits
        /// </summary>
        int OperatorID { get; set; }

        /// <summary>
        /// The unique ID of the edit, the edit model in the backand will be
        /// the key that identifies the edit (just the GUID for now, but more
        /// information may be needed later)
        /// </summary>
        Guid EditGroupId { get; set; }

        /// <summary>
        /// Basically if we Add an entry to a request, if the star date is today,
        /// it won't have a DriverLogId bc then no official driver log exists. BUT
        /// that then WOULD be the same driver log for all approved edits that happen
        /// on that day in the future so we need the info 
        /// </summary>
        int? DriverLogId { get; set; }

        /// <summary>
        /// The unique IDs of the entries that should get modified (i.e. they already exist and the values need to be updated)
        /// </summary>
        IEnumerable<Guid> ModifiedEntryIds { get; set; }

        /// <summary>
        /// The unique IDs of the entries that should get deleted (opposite of adding)
        /// </summary>
        IEnumerable<Guid> DeletedEntryIds { get; set; }

        /// <summary>
        /// The unique IDs of the entries that should get added (to prevent duplicates
        /// in the case that an edit is approved and this device doesn't actually have
        /// all the entries mentioned (because they are brand new since last sync - might
        /// not exist on device yet))
        /// </summary>
        IEnumerable<Guid> InsertedEntryIds { get; set; }

        /// <summary>
        /// Ids of the entries as they were before the edit, kept apart from ModifiedEntryIds.
        /// </summary>
        IEnumerable<Guid> OriginalEntryIds { get; set; }
    }

}
