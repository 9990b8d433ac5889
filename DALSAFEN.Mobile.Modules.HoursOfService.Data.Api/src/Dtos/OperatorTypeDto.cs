namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class OperatorTypeDto
    {
        /// <summary>
        /// The limit and time fields carry no unit in the shown code, so check the server's unit
        /// before doing arithmetic with them.
        /// </summary>
        public int Id { get; set; }

        public string OperatorTypeName { get; set; }

        public bool IsPassengerCarrying { get; set; }

        public int DrivingLimit { get; set; }

        public int DutyLimit { get; set; }

        public int MinOffDutyTime { get; set; }

        public bool OnDutyCountsForRest { get; set; }

        /// <summary>
        /// The nullable limits may be absent for operator types where that rule does not apply;
        /// treat null as no rule, not as zero.
        /// </summary>
        public int? RestedTime { get; set; }

        public int? MandatoryBreakMinutes { get; set; }

        public int? CycleResetTime { get; set; }

        public bool SleeperBerthProvision { get; set; }

        /// <summary>
        /// Only meaningful when SleeperBerthProvision is true.
        /// </summary>
        public int? MinConsecutiveSleeperBerthTimeForProvision { get; set; }

        public int? MinCombinedOffDutyTimeForProvision { get; set; }

        public bool ExcludeOffDutyAndSleeperBerthFromShift { get; set; }
    }
}
