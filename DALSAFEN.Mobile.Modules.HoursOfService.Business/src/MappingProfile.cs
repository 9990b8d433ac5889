using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using AutoMapperProfile = AutoMapper.Profile;
using HosCommonModels = DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using HosCommonEnums = DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFENHosCommonModels = DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business
{
    /// <summary>
    /// AutoMapper profile for hours-of-service records; each map's Ignore calls exclude destination
    /// members from automatic name matching, so configuration validation does not flag them as
    /// unmapped.
    /// </summary>
    public class MappingProfile : AutoMapperProfile
    {
        /// <summary>
        /// Order of registration does not matter, but source/destination pairs must stay unique; a
        /// second map for the same pair would replace the first.
        /// </summary>
        public MappingProfile()
        {
            // Relies purely on matching member names; renaming a property on either side silently
            // drops that value unless validation is run.
            CreateMap<HosCommonModels.IMotorCarrier, DomainMotorCarrier>();

            // represents a completed duty status event (previously persisted in local storage)
            CreateMap<DALSAFENHosCommonModels.IDriverLogEntry, DALSAFENHosCommonModels.IStatusEvent>();
            // Status is ignored here, so it keeps its default after mapping and must be set by the
            // caller if it is needed.
            CreateMap<HosCommonModels.ILocalDriverLogEntry, DomainDriverDutyStatusEvent>()
                .ForMember(x => x.Status, o => o.Ignore());

            // represents a completed DEM status event (previously persisted in local storage)
            CreateMap<HosCommonModels.ILocalDriverLogEntry, DomainHosDutyExemptionModeStatusEvent>();

            // represents a new engine-based event that needs to be persisted
            CreateMap<DomainDriverLogEntry, HosCommonModels.IEngineControlModuleReading>()
                .ForMember(x => x.RPM, o => o.Ignore());

            // represents a new engine-based event that needs to be persisted
            CreateMap<DomainDriverLogEntry, HosCommonModels.IHosVehicleLocation>()
                .ForMember(x => x.Altitude, o => o.Ignore())
                .ForMember(x => x.Heading, o => o.Ignore())
                .ForMember(x => x.Speed, o => o.Ignore())
                .ForMember(x => x.Timestamp, o => o.MapFrom(y => y.EventOccurredOn));

            // represents a vehicle record attached to a driver's duty status event (previously persisted in local storage)
            CreateMap<HosCommonModels.IVehicleHistoryEntry, DomainDriverLogVehicle>()
                .ForMember(x => x.Vehicle, o => o.Ignore())
                .ForMember(x => x.Trailer, o => o.Ignore())
                .ForMember(x => x.DriverLogId, o => o.Ignore())
                .ForMember(x => x.ExternalDriverLogId, o => o.Ignore())
                .ForMember(x => x.MotorCarrierId, o => o.Ignore())
                .ForMember(x => x.StartingOdometer, o => o.Ignore())
                .ForMember(x => x.EndingOdometer, o => o.Ignore())
                .ForMember(x => x.LocalId, o => o.Ignore())
                .ForMember(x => x.Id, o => o.Ignore());

            // represents an edited record for a driver's duty status event that should be added to the remote driver's log
            CreateMap<HosCommonModels.IDriverLogEditEntry, DomainRemoteRecordedEvent>()
                .ForMember(x => x.EventEndedOn, o => o.Ignore())
                .ForMember(x => x.IsSynced, o => o.Ignore())
                .ForMember(x => x.CanEdit, o => o.Ignore())
                .ForMember(x => x.EndingDerivedOdometer, o => o.Ignore())
                .ForMember(x => x.EndingEngineOdometer, o => o.Ignore())
                .ForMember(x => x.EndingLocationDescription, o => o.Ignore())
                .ForMember(x => x.EndingLocationDescriptionSource, o => o.Ignore())
                .ForMember(x => x.StartingLocationDescription, o => o.Ignore())
                .ForMember(x => x.StartingLocationDescriptionSource, o => o.Ignore());

            // represents a driver's duty status event that should be added to the remote driver's log
            CreateMap<DALSAFENHosCommonModels.IDriverLogEntry, DomainRemoteRecordedEvent>()
                .ForMember(x => x.EventEndedOn, o => o.MapFrom(y => y.EventOccurredOn))
                .ForMember(x => x.IsSynced, o => o.Ignore())
                .ForMember(x => x.CanEdit, o => o.Ignore())
                .ForMember(x => x.EndingDerivedOdometer, o => o.Ignore())
                .ForMember(x => x.EndingEngineOdometer, o => o.Ignore())
                .ForMember(x => x.EndingLocationDescription, o => o.Ignore())
                .ForMember(x => x.EndingLocationDescriptionSource, o => o.Ignore())
                .ForMember(x => x.StartingLocationDescription, o => o.Ignore())
                .ForMember(x => x.StartingLocationDescriptionSource, o => o.Ignore());
        }
    }
}
