namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's claimed duty exceptions in a time range.
    /// </summary>
    public class GetClaimedShiftDutyExceptionsQuery : TimeRangeWithOperatorQuery
    {
    }
}
