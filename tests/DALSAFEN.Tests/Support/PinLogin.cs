using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Tests.Support
{
    /// <summary>An operator's PIN login from this phone (or another), as the login screen sends it.</summary>
    internal sealed class PinLogin : ILoginServiceRequest
    {
        public PinLogin(int mobileGroupId, string pin, bool endCurrentSession = false, string deviceId = "test-phone")
        {
            DeviceId = deviceId;
            MobileGroupId = mobileGroupId;
            OperatorPIN = pin;
            ShouldEndCurrentSession = endCurrentSession;
        }

        public string DeviceId { get; }
        public int MobileGroupId { get; }
        public string OperatorPIN { get; }
        public bool ShouldEndCurrentSession { get; }
    }
}
