/*
 * Command carrying a device identifier and a push token to register together.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface IRegisterPushNotificationTokenCommand : ICommand
    {
        string DeviceId { get; }
        string PushToken { get; }
    }
}
