namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class PageInfoOutputDto
    {
        public int PageNumber { get; set; }

        /// <summary>
        /// When RecordCount is zero, TotalPages may also be zero, so a loop over pages should test
        /// that before asking for page one.
        /// </summary>
        public int TotalPages { get; set; }

        public int RecordCount { get; set; }
    }
}
