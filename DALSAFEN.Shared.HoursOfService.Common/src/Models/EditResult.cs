using System.Collections.Generic;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents a result when overwriting one or more driverlog entries
    /// </summary>
    public class EditResult
    {
        /// <summary>
        /// The resulting driver log entries including new log entries and modified ones.
        /// </summary>
        public IEnumerable<IDriverLogEntry> Results { get; private set; }

        /// <summary>
        /// Whether the edition was performed successfully or not
        /// </summary>
        public bool EditSuccessful { get; private set; }

        /// <summary>
        /// An optional message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="results">The resulting driver log entries</param>
        /// <param name="editSuccessful">Whether the edition was performed successfully or not</param>
        /// <param name="message">An optional message</param>
        public EditResult(IEnumerable<IDriverLogEntry> results, bool editSuccessful, string message = null)
        {
            // The enumerable is stored as given, without a copy, so a lazy sequence is evaluated
            // each time Results is enumerated.
            Results = results;
            // Results is kept whatever the outcome, so callers should check EditSuccessful before
            // using it.
            EditSuccessful = editSuccessful;
            // Message defaults to null, so readers must allow for a missing message even when the
            // edit failed.
            Message = message;
        }
    }
}
