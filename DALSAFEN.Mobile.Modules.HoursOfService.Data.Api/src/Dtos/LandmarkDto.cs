/*
 * A named landmark point with coordinates and a radius in feet, each of which may be null.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class LandmarkDto
    {
        public Double? Latitude { get; set; }
        public Double? Longitude { get; set; }
        public string LandmarkName { get; set; }
        public Double? RadiusInFeet { get; set; }
    }
}
