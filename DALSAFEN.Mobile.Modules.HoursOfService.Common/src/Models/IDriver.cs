/*
 * A user whose driver's license is redeclared with this module's license type and made settable.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IDriver : IUser
    {
        new IDriversLicense DriversLicense { get; set; }
    }
}
