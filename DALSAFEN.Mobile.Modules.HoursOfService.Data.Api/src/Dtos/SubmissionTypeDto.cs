namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <summary>
    /// How the logs are sent to the FMCSA.
    /// </summary>
    enum SubmissionTypeDto
    {
        EMAIL,
        WEB
    }
}
