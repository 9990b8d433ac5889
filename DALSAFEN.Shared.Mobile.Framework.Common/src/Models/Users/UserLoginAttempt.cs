/*
 * Outcome of a login; success needs a user with a positive Id and no unauthorized flag.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models.Users
{
    public class UserLoginAttempt : IUserLoginAttempt
    {
        public IUser User { get; set; }
        public bool IsUnauthorized { get; set; }
        public bool IsLoginSuccessful => User != null && User.Id > 0 && !IsUnauthorized;
    }
}
