/*
 * AutoMapper profile that translates between the server's hours-of-service DTOs and the mobile
 * module's domain models and interfaces, in both directions. Inbound maps turn rule sets,
 * landmarks, log entries, edit requests, unassigned drive time and assignments into domain
 * objects. Outbound maps turn log entries, duty days, assignments, submission commands, operator
 * edits and vehicle trips into request DTOs. Every map is declared in the constructor; the only
 * helper, ConvertBackendLoggingExemptionId, runs inside the rule-set map. Absent nested DTO parts
 * mostly become 0 or null rather than errors, and the same conversions are repeated across several
 * maps.
 */
using System;
using System.Linq;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.HoursOfService.Common;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using AssetOperationType = DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums.AssetOperationType;
using AssetOperationTimeAssignmentStatus = DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums.AssetOperationTimeAssignmentStatus;
using HosOperatorDutyStatus = DALSAFEN.Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api
{
	/// <summary>
	/// Ignore marks a destination member as deliberately unmapped, so the mapper leaves it
	/// untouched and configuration validation does not report it; members not named in ForMember
	/// are matched by name convention.
	/// </summary>
	public class MappingProfile : Profile
	{
		/// <summary>
		/// All maps are registered once, when AutoMapper builds its configuration from this
		/// profile, so a new DTO or model pairing must be added here before any Map call can use
		/// it.
		/// </summary>
		public MappingProfile()
		{
			// Flattens the nested OperatorType, MultidayBasisType, TimeZone and LogExemptionType
			// parts of the DTO into flat rule properties. DayStartTime is cut to whole minutes, so
			// 06:00:45 gives 360.75 minutes, cast to 360, giving 06:00. The ignored members
			// (operator, vehicle, status sets, inspection flag, TimeZoneInfo) have no source in
			// the DTO and are left for other code to set.
			CreateMap<HosRuleSetDto, HosRuleSetBase>()
				.ForMember(x => x.Name, o => o.MapFrom(y => y.OperationRuleName))
				.ForMember(x => x.IsOperatorLogMandatory, o => o.MapFrom(y => y.IsDriverLogMandatory))
				.ForMember(x => x.AllowOversizeLoadException, o => o.MapFrom(y => y.AllowOversizedLoadException))
				.ForMember(x => x.AllowSleeperBerthProvision, o => o.MapFrom(y => y.OperatorType.SleeperBerthProvision))
				.ForMember(x => x.TimeZoneLabel, o => o.MapFrom(y => y.TimeZone.IanaTimeZone))
				.ForMember(x => x.ExemptLogTypeId, o => o.MapFrom(y => ConvertBackendLoggingExemptionId(y.LogExemptionType.Id)))
				.ForMember(x => x.WeekDurationDays, o => o.MapFrom(y => y.MultidayBasisType.CycleDurationDays))
				.ForMember(x => x.MaxOnDutyHoursPerCycle, o => o.MapFrom(y => y.MultidayBasisType.CycleOnDutyLimitHours))
				.ForMember(x => x.MaxDrivingHoursPerShift, o => o.MapFrom(y => y.OperatorType.DrivingLimit))
				.ForMember(x => x.MaxDutyHoursPerShift, o => o.MapFrom(y => y.OperatorType.DutyLimit))
				.ForMember(x => x.MinShiftResetHours, o => o.MapFrom(y => y.OperatorType.MinOffDutyTime))
				.ForMember(x => x.MaxDutyHoursBeforeRest, o => o.MapFrom(y => y.OperatorType.RestedTime))
				.ForMember(x => x.MandatoryBreakMinutes, o => o.MapFrom(y => y.OperatorType.MandatoryBreakMinutes))
				.ForMember(x => x.MinCycleResetHours, o => o.MapFrom(y => y.OperatorType.CycleResetTime))
				.ForMember(x => x.MinConsecutiveSleeperBerthTimeForProvision, o => o.MapFrom(y => y.OperatorType.MinConsecutiveSleeperBerthTimeForProvision))
				.ForMember(x => x.MinCombinedOffDutyTimeForProvision, o => o.MapFrom(y => y.OperatorType.MinCombinedOffDutyTimeForProvision))
				.ForMember(x => x.OnDutyCountsForRest, o => o.MapFrom(y => y.OperatorType.OnDutyCountsForRest))
				.ForMember(x => x.ExcludeOffDutyAndSleeperBerthFromShift, o => o.MapFrom(y => y.OperatorType.ExcludeOffDutyAndSleeperBerthFromShift))
				.ForMember(x => x.DayStartTime, o => o.MapFrom(y => TimeSpan.FromMinutes((int)y.DayStartTime.TotalMinutes)))
				.ForMember(x => x.OperatorId, o => o.Ignore())
				.ForMember(x => x.VehicleId, o => o.Ignore())
				.ForMember(x => x.RestBreakStatuses, o => o.Ignore())
				.ForMember(x => x.ShiftResetStatuses, o => o.Ignore())
				.ForMember(x => x.CycleResetStatuses, o => o.Ignore())
				.ForMember(x => x.OnDutyStatuses, o => o.Ignore())
				.ForMember(x => x.RequiresRestBreakStatuses, o => o.Ignore())
				.ForMember(x => x.IsInspectionRequired, o => o.Ignore())
				.ForMember(x => x.TimeZoneInfo, o => o.Ignore());

			// Only the name needs a rule, because the DTO calls it LandmarkName; every other
			// landmark member is matched by name.
			CreateMap<LandmarkDto, BaseLandmark>()
				.ForMember(x => x.Name, o => o.MapFrom(y => y.LandmarkName));

			// Guid.Parse throws when EntryIdString is null or malformed, so an incoming entry
			// without an id aborts the whole mapping call; an entry that was never edited has no
			// original id, which maps to null. Missing operator, asset or co-operator become id 0
			// or a null name rather than an error. A location source other than USER_ENTERED maps
			// to GenerateFromLatLon.
			CreateMap<DriverLogEntryDto, Data.Api.DomainModels.DomainDriverLogEntry>()
				.ForMember(x => x.EntryId, opt => opt.MapFrom(y => Guid.Parse(y.EntryIdString)))
				.ForMember(x => x.EventType, opt => opt.MapFrom(y => (HosEventType)y.EventType))
				.ForMember(x => x.OperatorId, opt => opt.MapFrom(y => y.Operator == null ? 0 : y.Operator.Id))
				.ForMember(x => x.AssetId, opt => opt.MapFrom(y => y.Asset == null ? 0 : y.Asset.id))
				.ForMember(x => x.AssetName, opt => opt.MapFrom(y => y.Asset == null ? null : y.Asset.assetName))
				.ForMember(x => x.TrailerName, opt => opt.MapFrom(y => y.Trailer == null ? null : y.Trailer.assetName))
				.ForMember(x => x.CoOperatorId, opt => opt.MapFrom(y => y.coOperator == null ? 0 : y.coOperator.Id))
				.ForMember(x => x.CoOperatorName, opt => opt.MapFrom(y => y.coOperator == null ? null : y.coOperator.Name))
				.ForMember(x => x.LocationDescriptionSource, opt => opt.MapFrom(y => y.LocationDescriptionSource == DriverLogEntryDto.LocationSourceDescriptionDto.USER_ENTERED
					? HosLocationDescriptionSource.UserEntered
					: HosLocationDescriptionSource.GenerateFromLatLon))
				.ForMember(x => x.RecordOrigin, opt => opt.MapFrom(y => (HosRecordOrigin)y.RecordOrigin))
				.ForMember(x => x.RecordStatus, opt => opt.MapFrom(y => (HosRecordStatus)y.RecordStatus))
				.ForMember(x => x.OriginalEntryUniqueId, opt => opt.MapFrom(y => string.IsNullOrEmpty(y.OriginalEntryUniqueIdStr) ? (Guid?)null : Guid.Parse(y.OriginalEntryUniqueIdStr)));
			// Repeats the domain-entry rules for the interface target, minus CoOperatorName. For
			// an interface destination AutoMapper builds a runtime proxy type instead of a
			// concrete class. Any change to a conversion here, such as the id parsing or the
			// location source rule, must be made in all three log-entry maps to keep them
			// consistent.
			CreateMap<DriverLogEntryDto, IDriverLogEntry>()
				.ForMember(x => x.EntryId, opt => opt.MapFrom(y => Guid.Parse(y.EntryIdString)))
				.ForMember(x => x.EventType, opt => opt.MapFrom(y => (HosEventType)y.EventType))
				.ForMember(x => x.OperatorId, opt => opt.MapFrom(y => y.Operator == null ? 0 : y.Operator.Id))
				.ForMember(x => x.AssetId, opt => opt.MapFrom(y => y.Asset == null ? 0 : y.Asset.id))
				.ForMember(x => x.AssetName, opt => opt.MapFrom(y => y.Asset == null ? null : y.Asset.assetName))
				.ForMember(x => x.TrailerName, opt => opt.MapFrom(y => y.Trailer == null ? null : y.Trailer.assetName))
				.ForMember(x => x.CoOperatorId, opt => opt.MapFrom(y => y.coOperator == null ? 0 : y.coOperator.Id))
				.ForMember(x => x.LocationDescriptionSource, opt => opt.MapFrom(y => y.LocationDescriptionSource == DriverLogEntryDto.LocationSourceDescriptionDto.USER_ENTERED
					? HosLocationDescriptionSource.UserEntered
					: HosLocationDescriptionSource.GenerateFromLatLon))
				.ForMember(x => x.RecordOrigin, opt => opt.MapFrom(y => (HosRecordOrigin)y.RecordOrigin))
				.ForMember(x => x.RecordStatus, opt => opt.MapFrom(y => (HosRecordStatus)y.RecordStatus))
				.ForMember(x => x.OriginalEntryUniqueId, opt => opt.MapFrom(y => string.IsNullOrEmpty(y.OriginalEntryUniqueIdStr) ? (Guid?)null : Guid.Parse(y.OriginalEntryUniqueIdStr)));
			// Same rules again for the edit-entry interface; this is the shape the entries of an
			// edit request are read into.
			CreateMap<DriverLogEntryDto, IDriverLogEditEntry>()
				.ForMember(x => x.EntryId, opt => opt.MapFrom(y => Guid.Parse(y.EntryIdString)))
				.ForMember(x => x.EventType, opt => opt.MapFrom(y => (HosEventType)y.EventType))
				.ForMember(x => x.OperatorId, opt => opt.MapFrom(y => y.Operator == null ? 0 : y.Operator.Id))
				.ForMember(x => x.AssetId, opt => opt.MapFrom(y => y.Asset == null ? 0 : y.Asset.id))
				.ForMember(x => x.AssetName, opt => opt.MapFrom(y => y.Asset == null ? null : y.Asset.assetName))
				.ForMember(x => x.TrailerName, opt => opt.MapFrom(y => y.Trailer == null ? null : y.Trailer.assetName))
				.ForMember(x => x.CoOperatorId, opt => opt.MapFrom(y => y.coOperator == null ? 0 : y.coOperator.Id))
				.ForMember(x => x.LocationDescriptionSource, opt => opt.MapFrom(y => y.LocationDescriptionSource == DriverLogEntryDto.LocationSourceDescriptionDto.USER_ENTERED
					? HosLocationDescriptionSource.UserEntered
					: HosLocationDescriptionSource.GenerateFromLatLon))
				.ForMember(x => x.RecordOrigin, opt => opt.MapFrom(y => (HosRecordOrigin)y.RecordOrigin))
				.ForMember(x => x.RecordStatus, opt => opt.MapFrom(y => (HosRecordStatus)y.RecordStatus))
				.ForMember(x => x.OriginalEntryUniqueId, opt => opt.MapFrom(y => string.IsNullOrEmpty(y.OriginalEntryUniqueIdStr) ? (Guid?)null : Guid.Parse(y.OriginalEntryUniqueIdStr)));

			// Purely by name convention; a renamed property on either side would leave a member
			// unmapped.
			CreateMap<SaveClaimedShiftDutyExceptionCommand, ClaimedShiftDutyExceptionDto>();

			// Outbound log entry. A missing location source is sent as enum value 0 and missing
			// engine hours as 0. A trailer id of 0 means no trailer and is sent as null, so 0
			// gives null and 17 gives 17. The checksum is not produced by the mapper and must be
			// filled in separately.
			CreateMap<IDriverLogEntry, UpsertDriverLogEntryDto>()
				.ForMember(x => x.Odometer, opt => opt.MapFrom(y => y.EngineOdometer))
				.ForMember(x => x.CoOperatorId, opt => opt.MapFrom(y => y.CoOperatorId))
				.ForMember(x => x.CertifiedDutyDayStartedOn, opt => opt.MapFrom(y => y.CertifiedDriverLogStart))
				.ForMember(x => x.LocationDescriptionSource, opt => opt.MapFrom(y => y.LocationDescriptionSource ?? (HosLocationDescriptionSource)0))
				.ForMember(x => x.TrailerId, opt => opt.MapFrom(y => y.TrailerId == 0 ? null : y.TrailerId))
				.ForMember(x => x.TotalEngineHours, opt => opt.MapFrom(y => y.TotalEngineHours ?? 0))
				.ForMember(x => x.Checksum, opt => opt.Ignore());
			// DtoEntries are mapped element by element through whichever map matches their types.
			// A missing operator gives id 0. ShippingNumberChanged is true only when the old and
			// new numbers differ, so two nulls count as unchanged. IsSynced is left for local sync
			// code.
			CreateMap<Data.Api.Dtos.DriverLogEditRequestDto, IDriverLogEditRequestGroup>()
				.ForMember(x => x.Entries, opt => opt.MapFrom(y => y.DtoEntries))
				.ForMember(x => x.IsSynced, opt => opt.Ignore())
				.ForMember(x => x.OperatorId, opt => opt.MapFrom(y => y.Operator != null ? y.Operator.Id : 0))
				.ForMember(x => x.ShippingNumberChanged, opt => opt.MapFrom(y => y.OldShippingNumber != y.NewShippingNumber));

			// Unlike log entries, a missing asset gives a null asset id here rather than 0. Only
			// derived odometers come from the DTO; engine odometers and the operator are not set.
			// Both location sources are forced to GenerateFromLatLon whatever the DTO holds.
			CreateMap<UnassignedDriveTimeEntryDto, Data.Api.DomainModels.DomainUnassignedOperationRecord>()
				.ForMember(x => x.AssetId, opt => opt.MapFrom(y => y.Asset == null ? null : (int?)y.Asset.id))
				.ForMember(x => x.EventOccurredOn, opt => opt.MapFrom(y => y.EventOccurredOn))
				.ForMember(x => x.EndTimestamp, opt => opt.MapFrom(y => y.EventEndedOn))
				.ForMember(x => x.DerivedOdometer, opt => opt.MapFrom(y => y.StartingOdometer))
				.ForMember(x => x.EngineOdometer, opt => opt.Ignore())
				.ForMember(x => x.AssetName, opt => opt.MapFrom(y => y.Asset == null ? null : y.Asset.assetName))
				.ForMember(x => x.OperatorId, opt => opt.Ignore())
				.ForMember(x => x.EndingEngineOdometer, opt => opt.Ignore())
				.ForMember(x => x.EndingDerivedOdometer, opt => opt.MapFrom(y => y.EndingOdometer))
				.ForMember(x => x.EndingLocationDescriptionSource, opt => opt.MapFrom(y => HosLocationDescriptionSource.GenerateFromLatLon))
				.ForMember(x => x.StartingLocationDescription, opt => opt.MapFrom(y => y.LocationDescription))
				.ForMember(x => x.StartingLocationDescriptionSource, opt => opt.MapFrom(y => HosLocationDescriptionSource.GenerateFromLatLon));
			// Convention-only map from a duty day to its update request.
			CreateMap<IDutyDay, UpdateDutyDayDto>();
			// As makes requests for the interface produce a DomainUnassignedOperationRecord,
			// reusing the member rules of the concrete map above, which must therefore stay
			// defined.
			CreateMap<UnassignedDriveTimeEntryDto, IUnassignedOperationRecord>().As<DomainModels.DomainUnassignedOperationRecord>();
			// Only the id needs a rule: the assignment's Id is sent as RequestId, and the rest
			// match by name.
			CreateMap<IDriveTimeAssignment, DriveTimeAssignmentUpdateDto>()
				.ForMember(x => x.RequestId, opt => opt.MapFrom(y => y.Id));
			// AffectsLogDates becomes the start date of each attached driver log, in order, or
			// null when the DTO has no log list. A missing operator gives id 0, and IsSynced is
			// left for local sync code.
			CreateMap<AssignmentDto, IDriveTimeAssignment>()
				.ForMember(x => x.OperatorId, opt => opt.MapFrom(y => (y.Operator != null) ? y.Operator.Id : 0))
				.ForMember(x => x.IsSynced, opt => opt.Ignore())
				.ForMember(x => x.AffectsLogDates, opt => opt.MapFrom(y => y.DriverLogs != null ? y.DriverLogs.Select(log => (DateTimeOffset?)log.LogStartedOn) : null));
			// The concrete assignment reads added and deleted entries into its Domain collections,
			// each element going through the entry map below. It uses the same log-date rule as
			// the interface map and takes OperatorId by convention.
			CreateMap<AssignmentDto, DomainModels.DomainDriveTimeAssignment>()
				.ForMember(x => x.DomainAddedEntries, opt => opt.MapFrom(y => y.AddedEntries))
				.ForMember(x => x.DomainDeletedEntries, opt => opt.MapFrom(y => y.DeletedEntries))
				.ForMember(x => x.IsSynced, opt => opt.Ignore())
				.ForMember(x => x.AffectsLogDates, opt => opt.MapFrom(y => y.DriverLogs != null ? y.DriverLogs.Select(log => (DateTimeOffset?)log.LogStartedOn) : null));
			// Only some members guard against a null AssetOperationTimes. Annotation, asset,
			// odometers and operator dereference it directly, so it must be present; the guarded
			// fields fall back to 0, null or DateTimeOffset.MinValue. A requested duty status
			// takes precedence over the recorded one; with neither present the result is None.
			CreateMap<AssignmentEntryDto, IAssignmentEntry>()
				.ForMember(x => x.Annotation, opt => opt.MapFrom(y => y.AssetOperationTimes.Annotation))
				.ForMember(x => x.AssetId, opt => opt.MapFrom(y => y.AssetOperationTimes.Asset != null ? y.AssetOperationTimes.Asset.id : 0))
				.ForMember(x => x.AssetName, opt => opt.MapFrom(y => y.AssetOperationTimes.Asset != null ? y.AssetOperationTimes.Asset.assetName : null))
				.ForMember(x => x.AssetOperationType, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.AssetOperationType : null))
				.ForMember(x => x.AssignmentStatus, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.AssignmentStatus : null))
				.ForMember(x => x.EventOccurredOn, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.EventOccurredOn : DateTimeOffset.MinValue))
				.ForMember(x => x.EventEndedOn, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.EventEndedOn : DateTimeOffset.MinValue))
				.ForMember(x => x.Id, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.Id : 0))
				.ForMember(x => x.Latitude, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.Latitude : 0))
				.ForMember(x => x.Longitude, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.Longitude : 0))
				.ForMember(x => x.LocationDescription, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.StartingLocationDescription : null))
				.ForMember(x => x.OperatorDutyStatus, opt => opt.MapFrom(y => (HosOperatorDutyStatus?)(int?)(y.RequestedOperatorDutyStatus
					?? (y.AssetOperationTimes != null ? y.AssetOperationTimes.OperatorDutyStatus : Dtos.HosOperatorDutyStatus.NONE))))
				.ForMember(x => x.OperatorId, opt => opt.MapFrom(y => y.AssetOperationTimes.OperatorId))
				.ForMember(x => x.DerivedOdometer, opt => opt.MapFrom(y => y.AssetOperationTimes.StartingOdometer))
				.ForMember(x => x.EngineOdometer, opt => opt.Ignore())
				.ForMember(x => x.EndingDerivedOdometer, opt => opt.MapFrom(y => y.AssetOperationTimes.EndingOdometer))
				.ForMember(x => x.EndingEngineOdometer, opt => opt.Ignore())
				.ForMember(x => x.EndingLocationDescription, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.EndingLocationDescription : null))
				.ForMember(x => x.EndingLocationDescriptionSource, opt => opt.MapFrom(y => HosLocationDescriptionSource.GenerateFromLatLon))
				.ForMember(x => x.StartingLocationDescription, opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.StartingLocationDescription : null))
				.ForMember(x => x.StartingLocationDescriptionSource, opt => opt.MapFrom(y => HosLocationDescriptionSource.GenerateFromLatLon))
				.ForMember(x => x.MotorCarrierId, opt => opt.MapFrom(y => y.AssetOperationTimes.Asset != null &&  y.AssetOperationTimes.Asset.CurrentMotorCarrier != null ? y.AssetOperationTimes.Asset.CurrentMotorCarrier.Id : 0));

			// Submission method is a two-way choice: SendViaEmail true gives EMAIL, and false
			// gives WEB. The command's InstallationId is sent as the ELD installation id.
			CreateMap<SubmitDriverLogsToFmcsaCommand, SubmissionRequestDto>()
				.ForMember(x => x.SubmissionType, opt => opt.MapFrom(y => y.SendViaEmail ? SubmissionTypeDto.EMAIL : SubmissionTypeDto.WEB))
				.ForMember(x => x.EldInstallationId, opt => opt.MapFrom(y => y.InstallationId));

			// Convention-only map of an operator edit to its DTO.
			CreateMap<IOperatorEdit, OperatorEditDto>();
			
			// Zero stands for "not recorded" on trips. A trailer id of 0 is sent as null, and an
			// odometer that is null or 0 is also sent as null. A starting odometer of 0 gives
			// null, while 1234.5 is sent unchanged.
			CreateMap<IVehicleHistoryEntryWithOdometer, AssetTripDto>()
				.ForMember(x => x.TrailerId, opt => opt.MapFrom(y => y.TrailerId == 0 ? (int?)null : y.TrailerId))
				.ForMember(x => x.StartingOdometer, opt => opt.MapFrom(y => !y.StartingOdometer.HasValue || y.StartingOdometer == 0 ? (decimal?)null : y.StartingOdometer))
				.ForMember(x => x.EndingOdometer, opt => opt.MapFrom(y => !y.EndingOdometer.HasValue || y.EndingOdometer == 0 ? (decimal?)null : y.EndingOdometer));
		}

		/// <summary>
		/// The server's logging exemption ids are not the mobile enum's numbers: 0 is no
		/// exemption and 1 the air-mile exemption; any other id, like a missing one, gives null.
		/// </summary>
		private HosDefaultLoggingExemption? ConvertBackendLoggingExemptionId(int? enumId)
		{
			// Returning here before the switch means GetValueOrDefault below never sees a missing
			// id and so never turns it into 0, which would wrongly mean no exemption.
			if (!enumId.HasValue)
			{
				return null;
			}

			switch (enumId.GetValueOrDefault())
			{
				// Only ids 0 and 1 have mobile counterparts; adding a server exemption type
				// requires a new case here, or it silently maps to null.
				case 0:
					return HosDefaultLoggingExemption.None;
				case 1:
					return HosDefaultLoggingExemption.AirMile150;
			}

			return null;
		}
	}
}
