/*
 * Registers the AutoMapper conversions the hours-of-service module uses between log-entry
 * interfaces and its app-side models. Members with the same name are copied automatically. The
 * Ignore calls mark members the mapping leaves unset, either for other code to fill or for an
 * AfterMap step to fill. Assignment entries become new operator-entered log entries. Other maps
 * build display rows, edited exemptions, display copies that keep a reference to their source
 * entry, and auto-recorded events.
 */
using System;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Status is ignored, so a created entry keeps its default status unless the caller
            // sets it; all other members are matched by name.
            CreateMap<IDriverLogEntry, CreatedDriverLogEntry>()
                .ForMember(x => x.Status, y => y.Ignore());

            // One source odometer reading fills both DerivedOdometer and EngineOdometer, so the
            // two start out equal. Most other members are ignored here and get no source value.
            CreateMap<IAssignmentEntry, CreatedDriverLogEntry>()
                .ForMember(x => x.Status, options => options.MapFrom(y => y.OperatorDutyStatus))
                .ForMember(x => x.DerivedOdometer, options => options.MapFrom(y => y.Odometer))
                .ForMember(x => x.EngineOdometer, options => options.MapFrom(y => y.Odometer))
                .ForMember(x => x.EntryId, options => options.Ignore())
                .ForMember(x => x.SequenceId, options => options.Ignore())
                .ForMember(x => x.RecordStatus, options => options.Ignore())
                .ForMember(x => x.RecordOrigin, options => options.Ignore())
                .ForMember(x => x.TrailerId, options => options.Ignore())
                .ForMember(x => x.TrailerName, options => options.Ignore())
                .ForMember(x => x.TotalEngineHours, options => options.Ignore())
                .ForMember(x => x.LocationDescriptionSource, options => options.Ignore())
                .ForMember(x => x.DistanceSinceLastCoordinate, options => options.Ignore())
                .ForMember(x => x.ELDMalfunctionIndicator, options => options.Ignore())
                .ForMember(x => x.ELDMalfunctionCode, options => options.Ignore())
                .ForMember(x => x.DataDiagnosticEventIndicator, options => options.Ignore())
                .ForMember(x => x.DataDiagnosticEventCode, options => options.Ignore())
                .ForMember(x => x.EditRequestedBy, options => options.Ignore())
                .ForMember(x => x.CoOperatorId, options => options.Ignore())
                .ForMember(x => x.OriginalEntryUniqueId, options => options.Ignore())
                .ForMember(x => x.ELDInstallationId, options => options.Ignore())
                .ForMember(x => x.CertifiedDriverLogStart, options => options.Ignore())
                .ForMember(x => x.CertifiedDriverLogId, options => options.Ignore())
                .AfterMap((source, destination) =>
                {
                    // AfterMap runs after member mapping, so these four values are final. Because
                    // a new Guid is drawn on each call, mapping the same assignment twice yields
                    // two entries with different EntryIds.
                    destination.EntryId = Guid.NewGuid();
                    destination.RecordOrigin = HosRecordOrigin.EnteredByOperator;
                    destination.RecordStatus = HosRecordStatus.Active;
                    destination.LocationDescriptionSource = HosLocationDescriptionSource.GenerateFromLatLon;
                });

            // The exemption and permission fields are ignored because they are not taken from the
            // log entry, so they stay at their defaults until set separately.
            CreateMap<IDriverLogEntry, DriverLogEntryDisplay>()
                .ForMember(x => x.ExemptionMessage, options => options.Ignore())
                .ForMember(x => x.ExemptionStatus, options => options.Ignore())
                .ForMember(x => x.CanDelete, options => options.Ignore())
                .ForMember(x => x.CanEdit, options => options.Ignore());

            // Unlike the previous map, CanEdit is not ignored here, so it is filled by name
            // matching from the local entry.
            CreateMap<ILocalDriverLogEntry, DriverLogEntryDisplay>()
                .ForMember(x => x.ExemptionMessage, options => options.Ignore())
                .ForMember(x => x.ExemptionStatus, options => options.Ignore())
                .ForMember(x => x.CanDelete, options => options.Ignore());

            // Every member is copied by name, with no overrides.
            CreateMap<IShiftDutyExemption, EditedDutyExemption>();

            // A copy of an entry that is moved for display (e.g. to the day start) keeps the entry it was made from.
            CreateMap<IDriverLogEntry, DriverLogEntryWithOriginal>()
                .ForMember(x => x.Original, options => options.Ignore())
                .AfterMap((source, destination) => destination.Original = source);

            // The destination is an interface, for which AutoMapper generates a proxy type. The
            // ending values and both location descriptions are ignored, so only the members that
            // match by name are filled.
            CreateMap<IDriverLogEntry, IAutoRecordedEvent>()

                .ForMember(x => x.EventEndedOn, options => options.Ignore())
                .ForMember(x => x.EndingEngineOdometer, options => options.Ignore())
                .ForMember(x => x.EndingDerivedOdometer, options => options.Ignore())
                .ForMember(x => x.EndingLocationDescription, options => options.Ignore())
                .ForMember(x => x.EndingLocationDescriptionSource, options => options.Ignore())
                .ForMember(x => x.StartingLocationDescription, options => options.Ignore())
                .ForMember(x => x.StartingLocationDescriptionSource, options => options.Ignore());

        }
    }
}
