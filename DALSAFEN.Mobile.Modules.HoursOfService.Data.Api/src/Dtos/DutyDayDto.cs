/*
 * A driver log day exposed as IDutyDay; logDate fills DayStart, and a missing certifiedOn leaves
 * CertifiedOn null.
 */
using Newtonsoft.Json;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DutyDayDto : IDutyDay
    {
        [JsonProperty("certifiedOn")]
        public DateTimeOffset? CertifiedOn { get; set; }
        [JsonProperty("logDate")]
        public DateTimeOffset DayStart { get; set; }
        public DateTimeOffset? LogStartedOn { get; set; }
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("shippingNumber")]
        public string ShippingNumber { get; set; }
        /// <summary>
        /// IsSynced and LocalId lack JsonIgnore, so Newtonsoft serializes them under their C#
        /// names.
        /// </summary>
        public bool IsSynced { get; set; }
        public int LocalId { get; set; }
    }
}
