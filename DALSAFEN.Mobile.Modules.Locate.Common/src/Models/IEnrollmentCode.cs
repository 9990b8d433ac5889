/*
 * Enrollment code model exposing only its short code string.
 */
namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface IEnrollmentCode
    {
        string ShortCode { get; }
    }
}
