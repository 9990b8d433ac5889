namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class TimeZoneDto
    {
        /// <summary>
        /// Gets or sets the name of the time zone.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the IANA time zone name.
        /// </summary>
        public string IanaTimeZone { get; set; }
    }
}
