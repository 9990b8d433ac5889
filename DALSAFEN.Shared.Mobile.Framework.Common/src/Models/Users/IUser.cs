/*
 * Signed-in user: id, name, image URL, token, and two separate scope lists, one for the mobile
 * group and one for the user.
 */
using System.Collections.Generic;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models.Users
{
    public interface IUser
    {
        int Id { get; }
        string Name { get; }
        string ImageUrl { get; }
        string Token { get; }
        IEnumerable<string> MobileGroupScopes { get; }
        IEnumerable<string> UserScopes { get; }
    }
}
