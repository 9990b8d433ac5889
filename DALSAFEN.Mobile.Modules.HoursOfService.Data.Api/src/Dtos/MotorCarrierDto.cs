/*
 * Motor carrier with its USDOT number and vehicles, exposed as IMotorCarrierWithAssets.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class MotorCarrierDto: IMotorCarrierWithAssets
    {
        public int Id { get; set; }
        [JsonProperty("motorCarrierName")]
        public string Name { get; set; }
        [JsonProperty("usDotNumber")]
        public string USDOTNo { get; set; }
        [JsonProperty("assets")]
        public IEnumerable<MotorCarrierVehicleDto> DtoAssets { get; set; }
        /// <summary>
        /// Assets returns the same deserialized DtoAssets sequence viewed through the interface,
        /// without copying it, and it is null when the JSON has no assets.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IMotorCarrierVehicleWithRules> Assets { get => DtoAssets; }
    }
}
