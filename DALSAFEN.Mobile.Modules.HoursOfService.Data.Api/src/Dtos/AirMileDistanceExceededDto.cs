/*
 * Holds a single nullable timestamp, ExceededOn, which the only constructor fills from a non-null
 * DateTimeOffset.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    internal class AirMileDistanceExceededDto
    {
        public DateTimeOffset? ExceededOn { get; set; }

        public AirMileDistanceExceededDto(DateTimeOffset dateTime)
        {
            ExceededOn = dateTime;
        }
    }
}
