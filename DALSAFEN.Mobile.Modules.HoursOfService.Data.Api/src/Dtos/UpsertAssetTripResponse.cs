namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class UpsertAssetTripResponse
    {
        /// <summary>
        /// The property name has to match the mutation's result field so the response deserializes
        /// into it.
        /// </summary>
        public AssetTripDto UpsertAssetTrip { get; set; }
    }
}
