/*
 * Session security data: the signed-in user, the chosen mobile group, a token and its expiry time.
 */
using System;
using Newtonsoft.Json;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public class SecurityContext
    {
        /// <summary>
        /// The converter attributes name LoginUser and MobileGroup as the concrete types paired
        /// with these interface-typed properties.
        /// </summary>
        [JsonConverter(typeof(ConcreteObjectConverter<IUser, LoginUser>))]
        public IUser User { get; set; }
        [JsonConverter(typeof(ConcreteObjectConverter<IMobileGroup, MobileGroup>))]
        public IMobileGroup MobileGroup { get; set; }
        public string Token { get; set; }
        public DateTimeOffset TokenExpiration { get; set; }
    }
}
