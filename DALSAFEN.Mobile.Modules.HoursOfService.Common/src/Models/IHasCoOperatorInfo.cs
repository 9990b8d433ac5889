/*
 * Settable co-operator id and name; the id may be null.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IHasCoOperatorInfo
    {
        int? CoOperatorId { get; set; }
        string CoOperatorName { get; set; }
    }
}
