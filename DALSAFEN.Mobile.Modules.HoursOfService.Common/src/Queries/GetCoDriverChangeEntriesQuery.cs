namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's co-driver change entries in a time range.
    /// </summary>
    public class GetCoDriverChangeEntriesQuery : TimeRangeWithOperatorQuery
    {
    }
}
