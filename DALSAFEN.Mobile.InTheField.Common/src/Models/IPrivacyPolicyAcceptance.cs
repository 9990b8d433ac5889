/*
 * Model contract pairing an acceptance timestamp with a privacy policy URL string.
 */
using System;

namespace DALSAFEN.Mobile.InTheField.Common.Models
{
    public interface IPrivacyPolicyAcceptance
    {
        DateTime PolicyAcceptedOn { get; set; }
        string PrivacyPolicyURL { get; set; }
    }
}
