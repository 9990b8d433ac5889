/*
 * Presents a platform user as a driver and holds the driver's license alongside. Every identity
 * property reads through to the wrapped User each time it is read, so it gives 0 or null while
 * User is unset.
 */
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainDriver : IDriver, IUser
    {
        public IUser User { get; set; }
        public int Id => User?.Id ?? 0;
        public string Name => User?.Name;
        public string ImageUrl => User?.ImageUrl;
        public string Token => User?.Token;
        public IEnumerable<string> MobileGroupScopes => User?.MobileGroupScopes;
        public IEnumerable<string> UserScopes => User?.UserScopes;

        public IDriversLicense DriversLicense { get; set; }

        public override string ToString()
        {
            // Null while User is unset.
            return Name;
        }
    }
}
