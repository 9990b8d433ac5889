namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's log entries in a time range; inactive and certification entries only when asked for.
    /// </summary>
    public class GetDriverLogEntriesQuery : TimeRangeWithOperatorQuery
    {
        public bool IncludeInactiveEntries { get; set; }
        public bool IncludeCertificationEvents { get; set; }
    }
}
