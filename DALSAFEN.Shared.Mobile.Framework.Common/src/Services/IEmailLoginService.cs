/*
 * Email login outcomes and a service that logs in, logs out, and checks for a persisted refresh
 * token. It raises OnLogin and OnLogout events.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public enum EmailLoginResponse
    {
        Success,
        Unauthorized,
        UserCanceled,
        Failure
    }

    public interface IEmailLoginService
    {
        event EventHandler OnLogin;
        event EventHandler OnLogout;

        Task<EmailLoginResponse> LoginAsync();
        Task<bool> LogoutAsync();
        Task<bool> HasPersistedRefreshToken();
    }
}
