namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums
{
    /// <summary>
    /// A step of an office request on the device.
    /// </summary>
    public enum RequestUpdateOperation
    {
        Receive,
        Acknowlegde,
        Approve,
        Reject
    }
}
