namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's certification entries in a time range.
    /// </summary>
    public class GetCertificationEntriesQuery : TimeRangeWithOperatorQuery
    {
    }
}
