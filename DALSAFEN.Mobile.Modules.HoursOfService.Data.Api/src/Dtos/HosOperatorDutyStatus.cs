/*
 * Duty status values, numbered from NONE at 0 to ON_DUTY at 4.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    internal enum HosOperatorDutyStatus
    {
        NONE = 0,
        OFF_DUTY = 1,
        SLEEPER_BERTH = 2,
        DRIVING = 3,
        ON_DUTY = 4,
    }
}
