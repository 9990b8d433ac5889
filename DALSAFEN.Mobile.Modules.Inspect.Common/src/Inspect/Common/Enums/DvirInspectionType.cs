namespace DALSAFEN.Mobile.Modules.Inspect.Common.Enums
{
    /// <summary>
    /// Values start at 1, so default(DvirInspectionType) of 0 is not a named member. The number is
    /// sent to the server as ComplianceInspectionType; the HOS flags map as IsTrailer x IsPostTrip:
    /// vehicle pre-trip 1, vehicle post-trip 2, trailer pre-trip 3, trailer post-trip 4.
    /// </summary>
    public enum DvirInspectionType
    {
        PreTripVehicle = 1,
        PostTripVehicle,
        PreTripTrailer,
        PostTripTrailer,
    }
}
