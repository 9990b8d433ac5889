namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A plain name and id pair, as kept in the list caches.
    /// </summary>
    public class DisplayNameAndId : IHasDisplayNameAndId
    {
        public string DisplayName { get; set; }
        public string Id { get; set; }

        /// <summary>The pickers list it by its name.</summary>
        public override string ToString() => DisplayName;
    }
}
