using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents a Logged User from the User table 
    /// </summary>
    internal class User
    {
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>The primary key.</value>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the mobile group identifier.
        /// </summary>
        /// <value>The mobile group identifier.</value>
        public int MobileGroupId { get; set; }

        /// <summary>
        /// Gets or sets the motor carrier dot numer.
        /// </summary>
        /// <value>The motor carrier dot number.</value>
        public string MotorCarrierDotNumer { get; set; }

        /// <summary>
        /// Gets or sets the pin.
        /// </summary>
        /// <value>The pin.</value>
        public string Pin { get; set; }

        /// <summary>
        /// Gets or sets the name of the logged user
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the image URL of the user.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the authorized modules list.
        /// </summary>
        /// <value>The authorized modules list.</value>
        public string AuthorizedModulesList { get; set; }
    }
}
