/*
 * Exposes a display name and a string id, both read-only.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IHasDisplayNameAndId
    {
        string DisplayName { get; }
        string Id { get; }
    }
}
