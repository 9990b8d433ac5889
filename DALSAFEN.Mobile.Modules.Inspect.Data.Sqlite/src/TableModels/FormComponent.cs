using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents a Component 1:1 from the FormComponent table
    /// </summary>
    internal class FormComponent
    {
        /// <summary>
        /// Gets or sets passed in as a composite of the id from the core db and the id of the loading FormTemplateId
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the form template identifier.
        /// </summary>
        /// <value>The form template identifier.</value>
        public int FormTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the icon identifier.
        /// </summary>
        /// <value>The icon identifier.</value>
        public int IconId { get; set; }

        /// <summary>
        /// Gets or sets the icon URL.
        /// </summary>
        /// <value>The icon URL.</value>
        public string IconUrl { get; set; }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>The sort order.</value>
        public int SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the URL to the mechanic signature.
        /// </summary>
        /// <value>The mechanic signature URL.</value>
        public string MechanicSignatureUrl { get; set; }
    }
}
