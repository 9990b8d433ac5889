/*
 * Log exemption type lookup with a numeric ID, a name and a description.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class LogExemptionTypeDto
    {
        public int Id { get; set; }
        public string LogExemptionTypeName { get; set; }
        public string Description { get; set; }
    }
}
