using System;
using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents a CompletedComponent 1:1 from the FormComponent table
    /// </summary>
    internal class CompletedComponent
    {
        /// <summary>
        /// Gets or sets local primary key id.
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the completed inspection identifier.
        /// </summary>
        /// <value>The completed inspection identifier.</value>
        public int CompletedInspectionId { get; set; }

        /// <summary>
        /// Gets or sets the server component identifier.
        /// </summary>
        /// <value>The server component identifier.</value>
        public int? ServerComponentId { get; set; }

        /// <summary>
        /// Gets or sets the external GUID. A GUID for tracking local data.
        /// </summary>
        /// <value>The external unique identifier.</value>
        [Indexed]
        public Guid? ExternalGuid { get; set; }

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
        /// Gets or sets the form template component identifier.
        /// </summary>
        /// <value>The form template component identifier.</value>
        public int FormTemplateComponentId { get; set; }

        /// <summary>
        /// Gets or sets the URL to the mechanic signature.
        /// </summary>
        /// <value>The mechanic signature URL.</value>
        public string MechanicSignatureUrl { get; set; }
    }
}
