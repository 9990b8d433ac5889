/*
 * Maps each violation type to its text from Strings, falling back to the literal "Unknown" for any
 * other value.
 */
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Helpers
{
    internal class EnumHelpers
    {
        /// <summary>
        /// Static and taking an argument, so it is called as EnumHelpers.ToString(type) and does
        /// not override object.ToString.
        /// </summary>
        public static string ToString(HosViolationType violationType)
        {
            switch (violationType)
            {
                case HosViolationType.Rest:
                    return Strings.HosViolationType_Rest;
                case HosViolationType.Shift:
                    return Strings.HosViolationType_Shift;
                case HosViolationType.Cycle:
                    return Strings.HosViolationType_Cycle;
                case HosViolationType.Driving:
                    return Strings.HosViolationType_Driving;
                default:
                    // This fallback is not taken from Strings.
                    return "Unknown";
            }
        }
    }
}
