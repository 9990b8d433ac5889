/*
 * Registers the push token, returning a success flag, and can listen for token updates.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IRegisterPushNotificationTokenService
    {
        Task<bool> RegisterPushNotificationToken();
        void ListenForTokenUpdates();
    }

}
