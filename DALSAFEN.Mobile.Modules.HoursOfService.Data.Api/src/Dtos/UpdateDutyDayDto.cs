/*
 * Carries one shipping number, sent as JSON field shippingNumber.
 */
using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class UpdateDutyDayDto
    {
        [JsonProperty("shippingNumber")]
        public string ShippingNumber { get; set; }
    }
}
