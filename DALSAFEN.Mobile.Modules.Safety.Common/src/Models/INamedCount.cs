namespace DALSAFEN.Mobile.Modules.Safety.Common.Models
{
    /// <summary>
    /// One row of a score card table: an infraction type with its number of events, or a month
    /// with its score. DisplayName is settable so the screen can replace month numbers with names.
    /// </summary>
    public interface INamedCount
    {
        string DisplayName { get; set; }
        double Count { get; }
    }
}
