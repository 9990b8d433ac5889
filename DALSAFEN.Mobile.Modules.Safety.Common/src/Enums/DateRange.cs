namespace DALSAFEN.Mobile.Modules.Safety.Common.Enums
{
    /// <summary>
    /// The periods a score card covers. Stored as a number with each saved card, so keep the numbers
    /// fixed. Yesterday is the same window as Today (the last whole day), so both share one value.
    /// </summary>
    public enum DateRange
    {
        Today = 0,
        Yesterday = Today,
        ThisWeek = 1,
        ThisMonth = 2,
        ThisQuarter = 3
    }
}
