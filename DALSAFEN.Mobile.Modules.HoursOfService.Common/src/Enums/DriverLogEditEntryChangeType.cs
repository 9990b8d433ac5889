namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums
{
    /// <summary>
    /// What an entry of an edit request does to the log: Create and Copy (the changed copy of an
    /// entry) are added when the request is accepted, Modify (the entry being changed) and Remove
    /// are taken off it. Sent as the member name.
    /// </summary>
    public enum DriverLogEditEntryChangeType
    {
        Null,
        Create,
        Modify,
        Copy,
        Remove
    }
}
