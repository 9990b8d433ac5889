using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents a FormTemplate that has Components
    /// </summary>
    internal class FormTemplate
    {
        /// <summary>
        /// Gets or sets the id in the core db database for this template.
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the FormTemplate
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description given by the customer.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FormTemplate"/> is a basic DVIR.
        /// </summary>
        /// <value><c>true</c> if this instance is a basic DVIR; otherwise, <c>false</c>.</value>
        public bool IsComplianceTemplate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [should block inspections for ongoing issues].
        /// </summary>
        /// <value>Whether the inspection template has a rule blocking submission when
        /// unrelated issues are already open for any assets the user selects/merges.</value>
        public bool ShouldBlockInspectionsForOngoingIssues { get; set; }

        /// <summary>
        /// Gets or sets the expected component count.
        /// </summary>
        /// <value>The expected component count.</value>
        public int? ExpectedComponentCount { get; set; }
    }
}
