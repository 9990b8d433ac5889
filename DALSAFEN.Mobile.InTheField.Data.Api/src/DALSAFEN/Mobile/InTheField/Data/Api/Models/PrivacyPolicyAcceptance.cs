/*
 * Settable model that the privacy-policy query handler deserializes its response into: the
 * acceptance time and the policy URL.
 */
using System;
using DALSAFEN.Mobile.InTheField.Common.Models;

namespace DALSAFEN.Mobile.InTheField.Data.Api.Models
{
    internal class PrivacyPolicyAcceptance : IPrivacyPolicyAcceptance
    {
        public DateTime PolicyAcceptedOn { get; set; }

        public string PrivacyPolicyURL { get; set; }
    }
}
