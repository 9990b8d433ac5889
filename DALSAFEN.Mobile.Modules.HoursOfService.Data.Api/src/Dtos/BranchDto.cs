/*
 * Branch record with an ID, a name, an IANA time zone identifier and a numeric parent ID.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class BranchDto
    {
        public int ID { get; set; }
        public string BranchName { get; set; }
        public string IanaTimeZoneId { get; set; }
        public int ParentId { get; set; }
    }
}
