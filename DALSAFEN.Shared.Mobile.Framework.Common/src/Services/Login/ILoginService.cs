/*
 * Login service contract. It covers a mobile group lookup, PIN login from a request or from
 * separate values, email login, the current login type and logout. It raises OnLogin and OnLogout
 * events. ValidatePinLogin does not end the session unless endSession is true, and LogoutAsync
 * does not force logout unless forceLogout is true. GetLoginType returns a nullable LoginType.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services.Login
{
    public interface ILoginService
    {
        event EventHandler OnLogin;
        event EventHandler OnLogout;

        Task<IResult> TryLookupMobileGroupAsync(IMobileGroupLookupRequest request);

        Task<IUserLoginAttempt> TryLoginAsync(ILoginServiceRequest request);

        Task<IUserLoginAttempt> ValidatePinLogin(int mobileGroupId, string operatorPin, bool endSession = false);

        Task<EmailLoginResponse> EmailLoginAsync();

        LoginType? GetLoginType();

        Task<bool> LogoutAsync(bool forceLogout = false);
    }
}
