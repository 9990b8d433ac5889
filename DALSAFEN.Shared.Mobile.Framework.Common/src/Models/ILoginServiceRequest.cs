/*
 * Login request: device id, mobile group id, operator PIN, and whether to end the current session.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface ILoginServiceRequest
    {
        string DeviceId { get; }
        int MobileGroupId { get; }
        string OperatorPIN { get; }
        bool ShouldEndCurrentSession { get; }
    }
}
