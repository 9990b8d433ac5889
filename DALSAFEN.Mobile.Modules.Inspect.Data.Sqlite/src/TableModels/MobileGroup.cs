using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents an MobileGroup corresponding to DOT#
    /// </summary>
    public class MobileGroup
    {
        /// <summary>
        /// Gets or sets the id of the mobile group
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey]
        public int Id { get; set; }
        
        /// <summary>
        /// Gets or sets the inspection mobile company PIN
        /// </summary>
        /// <value>The company PIN.</value>
        public string CompanyPIN { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the mobile group
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        
    }
}
