/*
 * Maps a SQLite table of hours-of-service rule sets tied to a vehicle and an operator. Each row
 * holds the allowed exceptions, day and time zone settings, inspection form template ids and
 * numeric duty limits. The work location is flattened into four WorkLocation_ columns, all
 * nullable, so a row may have no work location.
 */
using SQLite;
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class HosRuleSetRecord
    {
        /// <summary>
        /// A new instance gets a fresh Guid when it is constructed, so inserts need no key set by
        /// hand. A value loaded from a row replaces it.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTimeOffset Timestamp { get; set; }
        public double? WorkLocation_Latitude { get; set; }
        public double? WorkLocation_Longitude { get; set; }
        public string WorkLocation_Name { get; set; }
        public int? WorkLocation_RadiusInFeet { get; set; }
        public int VehicleId { get; set; }
        public int OperatorId { get; set; }
        public string Name { get; set; }
        public bool IsInspectionRequired { get; set; }
        public bool IsOperatorLogMandatory { get; set; }
        public bool AllowYardMove { get; set; }
        public bool AllowPersonalConveyance { get; set; }
        public bool AllowAdverseDrivingConditionsException { get; set; }
        public bool Allow16HourShortHaulException { get; set; }
        public bool AllowOversizeLoadException { get; set; }
        public TimeSpan DayStartTime { get; set; }
        public TimeSpan TimeZoneOffset { get; set; }
        public string TimeZoneName { get; set; }
        public string TimeZoneLabel { get; set; }
        public int? PreTripAssetFormTemplateId { get; set; }
        public int? PostTripAssetFormTemplateId { get; set; }
        public int? PreTripTrailerFormTemplateId { get; set; }
        public int? PostTripTrailerFormTemplateId { get; set; }
        /// <summary>
        /// Nullable enum column; it is null when no exemption type is set.
        /// </summary>
        public HosDefaultLoggingExemption? ExemptLogTypeId { get; set; }

        /// <summary>
        /// The limits from here on are whole integers in the units their names give. The nullable
        /// ones may be left null.
        /// </summary>
        public int WeekDurationDays { get; set; }
        public int MaxOnDutyHoursPerCycle { get; set; }
        public int MaxDrivingHoursPerShift { get; set; }
        public int MaxDutyHoursPerShift { get; set; }
        public int MinShiftResetHours { get; set; }
        public int? MaxDutyHoursBeforeRest { get; set; }
        public int? MandatoryBreakMinutes { get; set; }
        public int? MinCycleResetHours { get; set; }
        public int? MinConsecutiveSleeperBerthTimeForProvision { get; set; }
        public int? MinCombinedOffDutyTimeForProvision { get; set; }
        public bool OnDutyCountsForRest { get; set; }
        public bool AllowSleeperBerthProvision { get; set; }
        public bool ExcludeOffDutyAndSleeperBerthFromShift { get; set; }
    }
}
