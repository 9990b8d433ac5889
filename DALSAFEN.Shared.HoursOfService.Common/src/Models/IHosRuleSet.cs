using System;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines the outermost setup and configuration rules for how Hours of Service calculations are made.
    /// </summary>
    public interface IHosRuleSet : IHosCalculationRules
    {
        /// <summary>
        /// The vehicle or asset with which this set of rules applies.
        /// </summary>
        int VehicleId { get; }
        /// <summary>
        /// The operator or driver with which these rules apply to.
        /// </summary>
        int OperatorId { get; }
        /// <summary>
        /// The name of the ruleset.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Gets a value indicating whether a vehicle inspection is required before logging duty time.
        /// </summary>
        bool IsInspectionRequired { get; }
        /// <summary>
        /// Gets a value indicating whether hours-of-service logging is mandatory.
        /// </summary>
        bool IsOperatorLogMandatory { get; }
        /// <summary>
        /// Gets a value indicating whether yard move exceptions are allowed.
        /// </summary>
        bool AllowYardMove { get; }
        /// <summary>
        /// Gets a value indicating whether personal conveyance exceptions are allowed.
        /// </summary>
        bool AllowPersonalConveyance { get; }
        /// <summary>
        /// Gets a value indicating whether adverse driving conditions exceptions are allowed.
        /// </summary>
        bool AllowAdverseDrivingConditionsException { get; }
        /// <summary>
        /// Gets a value indicating whether 16-hour short haul exceptions are allowed.
        /// </summary>
        bool Allow16HourShortHaulException { get; }
        /// <summary>
        /// Gets a value indicating whether oversize load exceptions are allowed.
        /// </summary>
        bool AllowOversizeLoadException { get; }
        /// <summary>
        /// Gets the fixed start time of the day.
        /// </summary>
        TimeSpan DayStartTime { get; }
        /// <summary>
        /// The time zone offset to use for time zone calculations.
        /// </summary>
        TimeSpan TimeZoneOffset { get; }
        /// <summary>
        /// Gets the Name of the Time Zone.
        /// </summary>
        public string TimeZoneName { get; }
        /// <summary>
        /// Gets the Label of the Time Zone that is used for display.
        /// </summary>
        public string TimeZoneLabel { get; }
        /// <summary>
        /// The landmark for the working location.
        /// </summary>
        ILandmark WorkLocation { get; }
    }
}
