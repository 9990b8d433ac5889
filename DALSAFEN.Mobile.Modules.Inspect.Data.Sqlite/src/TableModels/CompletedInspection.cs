using System;
using SQLite;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents a CompletedInspection, describes data for a Completed Inspections
    /// </summary>
    internal class CompletedInspection
    {
        /// <summary>
        /// Gets or sets local primary key id.
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the server inspection identifier.
        /// </summary>
        /// <value>The server inspection identifier.</value>
        public int? ServerInspectionId { get; set; }

        /// <summary>
        /// Gets or sets the mobile inspection identifier formally external ID.
        /// </summary>
        /// <value>The mobile inspection identifier.</value>
        public Guid? MobileInspectionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the form template.
        /// </summary>
        /// <value>The name of the form template.</value>
        public string FormTemplateName { get; set; }

        /// <summary>
        /// Gets or sets the inspected on.
        /// </summary>
        /// <value>The inspected on.</value>
        public DateTime InspectedOn { get; set; }

        /// <summary>
        /// Gets or sets the inspected by.
        /// </summary>
        /// <value>The inspected by.</value>
        public string InspectedBy { get; set; }

        /// <summary>
        /// Gets or sets the asset identifier.
        /// </summary>
        /// <value>The asset identifier.</value>
        public int AssetId { get; set; }

        /// <summary>
        /// Gets or sets the core asset identifier.
        /// </summary>
        /// <value>The core asset identifier.</value>
        public Guid? CoreAssetId { get; set; }

        /// <summary>
        /// Gets or sets the HOS asset trip id.
        /// </summary>
        /// <value>The HOS asset trip id.</value>
        public Guid? HoursOfServiceAssetTripId { get; set; }

        /// <summary>
        /// Gets or sets the asset text.
        /// </summary>
        /// <value>The asset text.</value>
        public string AssetText { get; set; }

        /// <summary>
        /// Gets or sets the asset branch.
        /// </summary>
        /// <value>The asset branch.</value>
        public string AssetBranch { get; set; }

        /// <summary>
        /// Gets or sets the odometer.
        /// </summary>
        /// <value>The odometer.</value>
        public double? Odometer { get; set; }

        /// <summary>
        /// Gets or sets the odometer reading as of.
        /// </summary>
        /// <value>The odometer reading as of.</value>
        public DateTimeOffset? OdometerReadingAsOf { get; set; }

        /// <summary>
        /// Gets or sets the engine hours.
        /// </summary>
        /// <value>The engine hours.</value>
        public double? EngineHours { get; set; }

        /// <summary>
        /// Gets or sets the engine hours reading as of.
        /// </summary>
        /// <value>The engine hours reading as of.</value>
        public DateTimeOffset? EngineHoursReadingAsOf { get; set; }

        /// <summary>
        /// Gets or sets the operator identifier.
        /// </summary>
        /// <value>The operator identifier.</value>
        public int OperatorId { get; set; }

        /// <summary>
        /// Gets or sets the form template identifier.
        /// </summary>
        /// <value>The form template identifier.</value>
        public int FormTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the uploaded on.
        /// </summary>
        /// <value>The uploaded on.</value>
        public DateTime? UploadedOn { get; set; }

        /// <summary>
        /// Gets or sets the expired on.
        /// </summary>
        /// <value>The expired on.</value>
        public DateTime? ExpiredOn { get; set; }

        /// <summary>
        /// Gets or sets the stage of inspection.
        /// </summary>
        /// <value>The inspection stage.</value>
        public string InspectionStage { get; set; }

        /// <summary>
        /// Gets or sets the inspection type.
        /// </summary>
        /// <value>The inspection type.</value>
        public DvirInspectionType? InspectionType { get; set; }

        /// <summary>
        /// Gets or sets the trailer number of a trailer being inspected.
        /// </summary>
        /// <value>The trailer number.</value>
        public string TrailerNumber { get; set; }

        /// <summary>
        /// Gets or sets whether the components of this inspection still need to be downloaded.
        /// </summary>
        /// <value><c>true</c> if components need downloading; otherwise, <c>false</c>.</value>
        public bool NeedsComponentDownload { get; set; }

        /// <summary>
        /// Gets or sets whether this inspection was pulled from the remote server.
        /// </summary>
        /// <value><c>true</c> if from remote; otherwise, <c>false</c>.</value>
        public bool FromRemote { get; set; }

        /// <summary>
        /// Gets or sets whether this inspection has an upload error.
        /// </summary>
        /// <value><c>true</c> if this instance has upload error; otherwise, <c>false</c>.</value>
        public bool HasUploadError { get; set; }

        /// <summary>
        /// Gets or sets the upload error.
        /// </summary>
        /// <value>The upload error.</value>
        public string UploadError { get; set; }
    }
}
