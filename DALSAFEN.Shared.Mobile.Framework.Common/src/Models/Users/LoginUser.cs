/*
 * Concrete user with an id, name, image link, token and two scope lists; SecurityContext pairs it
 * with IUser for JSON.
 */
using System.Collections.Generic;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models.Users
{
    public class LoginUser : IUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public string Token { get; set; }
        public IEnumerable<string> MobileGroupScopes { get; set; }
        public IEnumerable<string> UserScopes { get; set; }
    }
}
