/*
 * A carrier's vehicle or trailer, exposed as IMotorCarrierVehicleWithRules, with assetName mapped
 * to Name.
 */
using Newtonsoft.Json;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class MotorCarrierVehicleDto : IMotorCarrierVehicleWithRules
    {
        public int Id { get; set; }
        /// <summary>
        /// MotorCarrierId and AssetRules are skipped by JSON, so only code sets them after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public int MotorCarrierId { get; set; }
        [JsonProperty("assetName")]
        public string Name { get; set; }
        public string VIN { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        public AssetRuleOverrideDto CurrentAssetRulesetOverride { get; set; }
        [JsonIgnore]
        public IHosRuleSetWithInspectionTemplateIds AssetRules { get; set; }
        public Guid CoreAssetId { get; set; }
        public bool IsTrailer { get; set; }
        /// <summary>
        /// BranchName is null whenever Branch is null and otherwise returns Branch.BranchName; it
        /// has no setter, so reading JSON never changes it.
        /// </summary>
        public string BranchName => Branch?.BranchName;
        public BranchDto Branch { get;set; }
    }
}
