using System;
using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents an Inspect/FIT the data for a given asset for a given operator Id
    /// </summary>
    internal class OperatorAsset
    {
        /// <summary>
        /// Gets or sets the primary key for this OperatorAsset
        /// </summary>
        /// <value>The local key.</value>
        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }

        /// <summary>
        /// Gets or sets the asset identifier.
        /// </summary>
        /// <value>The asset identifier.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the core asset identifier.
        /// </summary>
        /// <value>The asset identifier from cloud API.</value>
        public Guid CoreAssetId { get; set; }

        /// <summary>
        /// Gets or sets the operator Id of the logged in operator.
        /// </summary>
        /// <value>The operator identifier.</value>
        public int OperatorId { get; set; }

        /// <summary>
        /// Gets or sets the mobile group identifier.
        /// </summary>
        /// <value>The mobile group identifier.</value>
        public int MobileGroupId { get; set; }

        /// <summary>
        /// Gets or sets the name of the asset.
        /// </summary>
        /// <value>The name of the asset.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a description of the asset.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        ///  Gets or sets a URL to an image of the asset.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the branch.
        /// </summary>
        /// <value>The branch name.</value>
        public string BranchText { get; set; }

        /// <summary>
        /// Gets or sets the vehicle identification number.
        /// </summary>
        /// <value>The vin.</value>
        public string VIN { get; set; }

        /// <summary>
        /// Gets or sets the plate number.
        /// </summary>
        /// <value>The plate.</value>
        public string Plate { get; set; }

        /// <summary>
        /// Gets or sets when this asset was last selected by the operator.
        /// </summary>
        /// <value>The last selected.</value>
        public DateTime? LastSelected { get; set; }

        /// <summary>
        /// Gets or sets the retrieved.
        /// </summary>
        /// <value>The retrieved.</value>
        public DateTimeOffset Retrieved { get; set; }

        /// <summary>
        /// Gets or sets the odometer of the asset.
        /// </summary>
        /// <value>The odometer.</value>
        public double Odometer { get; set; }

        /// <summary>
        /// Gets or sets the engine hours of the asset.
        /// </summary>
        /// <value>The engine hours.</value>
        public double EngineHours { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; set; }
    }
}
