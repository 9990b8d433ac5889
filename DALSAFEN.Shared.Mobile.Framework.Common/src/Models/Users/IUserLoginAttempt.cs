/*
 * Result of a login: the user, an unauthorized flag, and a read-only success flag.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models.Users
{
    public interface IUserLoginAttempt
    {
        IUser User { get; set; }

        bool IsUnauthorized { get; set; }

        bool IsLoginSuccessful { get; }
    }
}
