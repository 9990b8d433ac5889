/*
 * Asset as read from the API, with a numeric id, a name and its current motor carrier.
 */
using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class AssetDto
    {
        public int id { get; set; }
        public string assetName { get; set; }
        public MotorCarrierDto CurrentMotorCarrier { get; set; }
    }
}
