using SQLite;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents a FormCheckpoint 1:1 from the FormCheckpoint table
    /// </summary>
    internal class FormCheckpoint
    {
        /// <summary>
        /// Gets or sets passed in as a composite of the FromTemplateComponentId/FormTemplateId
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the form component identifier.
        /// </summary>
        /// <value>The form component identifier.</value>
        public int FormComponentId { get; set; }

        /// <summary>
        /// Gets or sets the type identifier.
        /// </summary>
        /// <value>The type identifier.</value>
        public int TypeId { get; set; }

        /// <summary>
        /// Gets or sets the prompt.
        /// </summary>
        /// <value>The prompt.</value>
        public string Prompt { get; set; }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>The sort order.</value>
        public int SortOrder { get; set; }

        /// <summary>
        /// Gets or sets whether this is required.
        /// </summary>
        /// <value>The is required.</value>
        public int IsRequired { get; set; }

        /// <summary>
        /// Gets or sets whether an issue should be created on inspection submission if this checkpoint fails.
        /// </summary>
        /// <value>The should alert on failure flag.</value>
        public int ShouldAlertOnFailure { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FormCheckpoint"/> is critical.
        /// </summary>
        /// <value><c>true</c> if critical; otherwise, <c>false</c>.</value>
        public bool IsCritical { get; set; }

        /// <summary>
        /// Gets or sets the dependency response.
        /// </summary>
        /// <value>The dependency response.</value>
        public string DependencyResponse { get; set; }

        /// <summary>
        /// Gets or sets the depends on identifier.
        /// </summary>
        /// <value>The depends on identifier.</value>
        public long? DependsOnId { get; set; }
    }
}
