/*
 * Declares the privacy-policy acceptance checks, with a local variant, plus the accept action, the
 * policy URL lookup, and an event that carries a bool.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface IPrivacyPolicyService
    {
        event EventHandler<bool> PrivacyPolicyAcceptedUpdated;
        Task<bool> HasAcceptedPrivacyPolicy();
        Task<bool> HasAcceptedPrivacyPolicyLocal();
        Task AcceptPrivacyPolicy();
        Task<string> GetPrivacyPolicyUrl();
    }
}
