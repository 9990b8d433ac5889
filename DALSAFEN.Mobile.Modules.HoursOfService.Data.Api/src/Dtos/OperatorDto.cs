using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class OperatorDto
    {
        /// <summary>
        /// The JSON names here are lower camel case, so renaming a property does not change the
        /// wire format.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The wire field is operatorName, not name; keep the attribute if the property is renamed.
        /// </summary>
        [JsonProperty("operatorName")]
        public string Name { get; set; }
    }
}
