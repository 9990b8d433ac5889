/*
 * Multi-day cycle basis with a name, a cycle length in days and an on-duty hour limit.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class MultidayBasisTypeDto
    {
        public int Id { get; set; }
        public string MultidayBasisTypeName { get; set; }
        public int CycleDurationDays { get; set; }
        public int CycleOnDutyLimitHours { get; set; }
    }
}
