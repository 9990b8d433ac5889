namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class PageInfoInputDto
    {
        /// <summary>
        /// Whether numbering starts at zero or one is set by the server; keep it consistent with
        /// PageInfoOutputDto.PageNumber.
        /// </summary>
        public int PageNumber { get; set; }

        public int PageSize { get; set; }
    }
}
