/*
 * Request carrying a company PIN used to look up a mobile group.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface IMobileGroupLookupRequest
    {
        string CompanyPIN { get; set; }
    }
}
