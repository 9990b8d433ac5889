/*
 * Declares the holder of the signed-in session: current user, mobile group, token and its expiry,
 * a user-switching flag, and events for session changes and endings. A session starts either from
 * a raw JWT or from a user that already exists.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Models;
using System.Security.Claims;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Security
{
    public interface ISecurityContextAccessor
    {
        event EventHandler ActiveSessionChanged;
        event EventHandler SessionEnded;

        IUser User { set; get; }
        IMobileGroup MobileGroup { set; get; }
        string Token { set; get; }
        DateTimeOffset TokenExpiration { set; get; }
        bool IsSwitchingUsers { set; get; }

        IUser StartSession(string jwt);
        /// <summary>
        /// tokenExpiration is optional and nullable, unlike the non-nullable TokenExpiration
        /// property.
        /// </summary>
        void StartSession(IUser user, DateTimeOffset? tokenExpiration = null);
        void Logout();
        bool IsValidSession();
        bool IsActiveSession();
        void MarkSessionEnded();
        IEnumerable<IModule> GetAuthorizedModules();

        Task RefreshToken();
        /// <summary>
        /// Token renewal comes in as a delegate, and RefreshToken itself takes no arguments.
        /// </summary>
        void SetRefreshTokenDelegate(Func<Task> refreshToken);
        IUser GetUserFromToken(string jwt);
    }
}
