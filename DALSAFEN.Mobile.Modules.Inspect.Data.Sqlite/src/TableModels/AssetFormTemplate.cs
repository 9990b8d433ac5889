namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents an association between an asset and a form template.
    /// </summary>
    internal class AssetFormTemplate
    {
        /// <summary>
        /// Gets or sets the asset identifier.
        /// </summary>
        /// <value>The asset identifier.</value>
        public int AssetId { get; set; }

        /// <summary>
        /// Gets or sets the form template identifier.
        /// </summary>
        /// <value>The form template identifier.</value>
        public int FormTemplateId { get; set; }
    }
}
