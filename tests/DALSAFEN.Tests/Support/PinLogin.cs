using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Tests.Support
{
    /// <summary>An operator's PIN login from this phone, as the login screen sends it.</summary>
    internal sealed class PinLogin : ILoginServiceRequest
    {
        public PinLogin(int mobileGroupId, string pin, bool endCurrentSession = false)
        {
            MobileGroupId = mobileGroupId;
            OperatorPIN = pin;
            ShouldEndCurrentSession = endCurrentSession;
        }

        public string DeviceId => "test-phone";
        public int MobileGroupId { get; }
        public string OperatorPIN { get; }
        public bool ShouldEndCurrentSession { get; }
    }
}
