/*
 * Envelope for the searchOperatorDriverLogEntries result, which deserializes as an array of driver
 * log entries.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriverLogEntryResponse
    {
        [JsonProperty("searchOperatorDriverLogEntries")]
        internal DriverLogEntryDto[] Entries { get; set; }
    }
}
