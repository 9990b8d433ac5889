namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Specifies the driver log section types.
    /// </summary>
    public enum HosDriverLogSectionType
    {
        /// <summary>
        /// Cycle reset.
        /// </summary>
        CycleReset,
        /// <summary>
        /// Shift reset log, replaced break.
        /// </summary>
        ShiftReset,
        /// <summary>
        /// Rest break.
        /// </summary>
        RestPeriod,
        /// <summary>
        /// Other duty status.
        /// </summary>
        ActiveDutyPeriod,
        /// <summary>
        /// Sleeper berth split and division(s) thereof.
        /// </summary>
        SplitSleeperBerthProvision,
        /// <summary>
        /// Empty section.
        /// </summary>
        Empty
    }
}
