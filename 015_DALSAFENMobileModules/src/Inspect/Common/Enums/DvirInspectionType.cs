namespace DALSAFEN.Mobile.Modules.Inspect.Common.Enums
{
    /// <summary>
    /// Values start at 1, so default(DvirInspectionType) of 0 is not a named member.
    /// </summary>
    public enum DvirInspectionType
    {
        PreTripVehicle = 1,
        PostTripVehicle,
        PreTripTrailer,
        PostTripTrailer,
    }
}
