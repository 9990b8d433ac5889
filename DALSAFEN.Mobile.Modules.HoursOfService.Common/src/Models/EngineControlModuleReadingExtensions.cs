namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public static class EngineControlModuleReadingExtensions
    {
        /// <summary>
        /// The engine's odometer when it reports one above zero; otherwise the derived odometer
        /// when allowed, else null.
        /// </summary>
        public static decimal? GetValidOdometer(this IEngineControlModuleReading reading, bool allowDerived)
        {
            if (reading?.EngineOdometer > 0)
                return reading.EngineOdometer;

            return allowDerived ? reading?.DerivedOdometer : null;
        }
    }
}
