using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class OperatorEditDto
    {
        /// <remarks>
        /// Gets or sets a unique id for this particular edit request.
        /// If not provided by the client, a new one will be generated
        /// on the server and included in the response. This allows the client
        /// to "group" a batch of edits with a common unique entry id and retrieve
        /// them from the result for diplay later.
        /// </remarks>
        [JsonProperty("EditRequestId")]
        public Guid EditGroupId { get; set; }

        /// <summary>
        /// Null when the edit is not tied to a single driver log.
        /// </summary>
        public int? DriverLogId { get; set; }

        /// <summary>
        /// The four id lists split one edit group by what happened to each entry; an entry id is
        /// expected in one list only.
        /// </summary>
        public IEnumerable<Guid> ModifiedEntryIds { get; set; }

        public IEnumerable<Guid> DeletedEntryIds { get; set; }

        public IEnumerable<Guid> InsertedEntryIds { get; set; }

        public IEnumerable<Guid> OriginalEntryIds { get; set; }
    }
}
