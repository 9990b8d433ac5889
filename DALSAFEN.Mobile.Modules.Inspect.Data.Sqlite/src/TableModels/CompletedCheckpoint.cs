using System;
using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// The completion data for a component on an in-progress inspection
    /// </summary>
    internal class CompletedCheckpoint
    {
        /// <summary>
        /// Gets or sets the primary key.
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the completed component this checkpoint is part of.
        /// </summary>
        /// <value>The parent completed component identifier.</value>
        public int CompletedComponentId { get; set; }

        /// <summary>
        /// Gets or sets value used to identify checkpoint local versus remote.
        /// </summary>
        /// <value>The external unique identifier.</value>
        [Indexed]
        public Guid? ExternalGuid { get; set; }

        /// <summary>
        /// Gets or sets the parent external unique identifier for the checkpoint.
        /// </summary>
        /// <value>The parent external unique identifier.</value>
        public Guid? ParentExternalGuid { get; set; }

        /// <summary>
        /// Gets or sets the depends on identifier.
        /// </summary>
        /// <value>The depends on identifier.</value>
        public long? DependsOnId { get; set; }

        /// <summary>
        /// Gets or sets the answer that shows this checkpoint's dependants.
        /// </summary>
        /// <value>The dependency response.</value>
        public string DependencyResponse { get; set; }

        /// <summary>
        /// Gets or sets the checkpoint's prompt - used to display to mechanic.
        /// </summary>
        /// <value>The prompt.</value>
        public string Prompt { get; set; }

        /// <summary>
        /// Gets or sets the checkpoint's user entered value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the type identifier.
        /// </summary>
        /// <value>The type identifier.</value>
        public int TypeId { get; set; }

        /// <summary>
        /// Gets or sets wether this checkpoint has failed.
        /// </summary>
        /// <value><c>true</c> if this checkpoint has failed;otherwise, <c>false</c>.</value>
        public bool? IsFailure { get; set; }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>The sort order.</value>
        public int SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the locally saved image URL.
        /// </summary>
        /// <value>The image url.</value>
        public string LocalImageFile { get; set; }

        /// <summary>
        /// Gets or sets the server image URL.
        /// </summary>
        /// <value>The server image URL.</value>
        public string ServerImageUrl { get; set; }

        /// <summary>
        /// Gets or sets whether this checkpoint's image has been uploaded to the server.
        /// </summary>
        /// <value>The is image uploaded.</value>
        public int IsImageUploaded { get; set; }

        /// <summary>
        /// Gets or sets wether this checkpoint is required.
        /// </summary>
        /// <value>The is required.</value>
        public int IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the form template component checkpoint identifier.
        /// </summary>
        /// <value>The form template component checkpoint identifier.</value>
        public long FormTemplateComponentCheckpointId { get; set; }

        /// <summary>
        /// Gets or sets whether an issue should be generated on inspection submission if this checkpoint fails.
        /// </summary>
        /// <value>The should alert on failure flag.</value>
        public int ShouldAlertOnFailure { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CompletedCheckpoint"/> is critical.
        /// </summary>
        /// <value><c>true</c> if critical; otherwise, <c>false</c>.</value>
        public bool IsCritical { get; set; }

        /// <summary>
        /// Gets or sets when the mechanic took the photo.
        /// </summary>
        /// <value>The image uploaded on <see cref="DateTime"/>.</value>
        public DateTime? ImageUploadedOn { get; set; }

        /// <summary>
        /// Gets or sets the date the mechanic deleted the image
        /// </summary>
        /// <value>The image deleted on<see cref="DateTime"/>.</value>
        public DateTime? ImageDeletedOn { get; set; }

        /// <summary>
        /// Gets or sets the text that gets displayed when a checkpoint is marked as failed
        /// Or when a checkpoint has additional details associated with it.
        /// </summary>
        /// <value>The StatusText.</value>
        public string StatusText { get; set; }
    }
}
