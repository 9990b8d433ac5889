/*
 * Holds a fixed catalog of hours-of-service exception modes and duty exemption modes as static
 * read-only instances. Each instance is set up with a display name plus flags or time offsets. Two
 * arrays collect them, and the two public methods return those arrays as they are, so every caller
 * gets the same shared instances.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Business.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Shared.HoursOfService.Business.Services
{
  /// <summary>
  /// Defines exceptions and exemptions
  /// </summary>
  public class DutyExceptionDefinitionService : IDutyExceptionDefinitionService
  {
    #region Detailed Definitions

    /// <summary>
    /// Requires a claim comment and sets a two-hour offset on both the drive and the shift time
    /// limits; it is the only entry here that sets a drive time offset.
    /// </summary>
    internal static readonly DomainExceptionMode AdverseDrivingConditions = new DomainExceptionMode(HosDutyException.AdverseDrivingConditions)
    {
      DisplayName = "Adverse Driving Conditions",
      ClaimCommentRequired = true,
      DriveTimeLimitOffset = TimeSpan.FromHours(2),
      ShiftTimeLimitOffset = TimeSpan.FromHours(2)
    };


    /// <summary>
    /// Only the shift time limit gets the two-hour offset here; no drive time offset is set, unlike
    /// adverse driving conditions.
    /// </summary>
    internal static readonly DomainExceptionMode ShortHaul_16Hour = new DomainExceptionMode(HosDutyException.SixteenHourShortHaul)
    {
      DisplayName = "16-Hour Short Haul Exception",
      ClaimCommentRequired = true,
      ShiftTimeLimitOffset = TimeSpan.FromHours(2)
    };


    /// <summary>
    /// Sets no time offsets and no claim comment requirement; its one flag bypasses the shift rest
    /// break.
    /// </summary>
    internal static readonly DomainExceptionMode OverSizeLoad = new DomainExceptionMode(HosDutyException.OversizeLoad)
    {
      DisplayName = "Oversize Load",
      BypassShiftRestBreak = true
    };

    /// <summary>
    /// Carries the same rest-break bypass as oversize load but is keyed to a different
    /// HosDutyException value.
    /// </summary>
    internal static readonly DomainExceptionMode Local_150_AirMile_Exemption = new DomainExceptionMode(HosDutyException.Local_150_AirMile_Exemption_Reference)
    {
      DisplayName = "150 Air Mile Exemption",
      BypassShiftRestBreak = true,
    };

    #endregion Detailed Definitions

    #region Exemptions & Exceptions Catalog

    /// <summary>
    /// List of all explicitly defined exceptions.
    /// </summary>
    internal static readonly IHosRuleException[] AllKnownExceptionModes = new IHosRuleException[]
    {
      AdverseDrivingConditions,
      ShortHaul_16Hour,
      OverSizeLoad,
      Local_150_AirMile_Exemption
    };


    #region Yard move

    /// <summary>
    /// Omitted from drive time only, whereas personal conveyance is also omitted from on-duty time.
    /// </summary>
    internal static readonly DomainDutyExemptionMode YardMove = new DomainDutyExemptionMode(HosDutyExemption.YardMove)
    {
      DisplayName = "Yard Move",
      ClaimCommentRequired = true,
      OmittedFromDriveTime = true
    };

    internal static readonly DomainDutyExemptionMode PersonalConveyance = new DomainDutyExemptionMode(HosDutyExemption.PersonalConveyance)
    {
      DisplayName = "Personal Conveyance",
      ClaimCommentRequired = true,
      OmittedFromDriveTime = true,
      OmittedFromOnDutyTime = true
    };

    /// <summary>
    /// A new exemption mode is returned by GetAllDefinedDutyExemptionTypes only if it is also
    /// listed here; exception modes likewise need an entry in AllKnownExceptionModes.
    /// </summary>
    internal static readonly IHosDutyExemption[] AllKnownDutyExemptionModes = new IHosDutyExemption[]
    {
      YardMove,
      PersonalConveyance
    };

    #endregion

    #endregion Exemptions & Exceptions Catalog

    #region DriverDutyExemptionFactory

    /// <summary>
    /// Gets the duty exemptions that are available for assignment to drivers
    /// </summary>
    public IEnumerable<IHosDutyExemption> GetAllDefinedDutyExemptionTypes() => AllKnownDutyExemptionModes;

    #endregion

    #region DriverDutyExceptionFactory

    /// <summary>
    /// Gets the duty exceptions that are available for assignment to drivers
    /// </summary>
    public IEnumerable<IHosRuleException> GetAllDefinedExceptionTypes() => AllKnownExceptionModes;

    #endregion

  }
}
