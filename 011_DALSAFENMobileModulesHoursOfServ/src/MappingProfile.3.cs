using AutoMapper;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api
{
    public partial class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Any source value other than USER_ENTERED, including ones added to the DTO enum
            // later, maps to GENERATED.
            CreateMap<DriverLogEntryDto, DomainDriverLogEntry>()
                .ForMember(dest => dest.LocationDescriptionSource,
                    opt => opt.MapFrom(y => y.LocationDescriptionSource == DriverLogEntryDto.LocationSourceDescriptionDto.USER_ENTERED
                        ? HosLocationDescriptionSource.USER_ENTERED
                        : HosLocationDescriptionSource.GENERATED));
            // The same rule is repeated for each destination type because AutoMapper configures
            // each source/destination pair separately.
            CreateMap<DriverLogEntryDto, IDriverLogEntry>()
                .ForMember(dest => dest.LocationDescriptionSource,
                    opt => opt.MapFrom(y => y.LocationDescriptionSource == DriverLogEntryDto.LocationSourceDescriptionDto.USER_ENTERED
                        ? HosLocationDescriptionSource.USER_ENTERED
                        : HosLocationDescriptionSource.GENERATED));
            CreateMap<DriverLogEntryDto, IDriverLogEditEntry>()
                .ForMember(dest => dest.LocationDescriptionSource,
                    opt => opt.MapFrom(y => y.LocationDescriptionSource == DriverLogEntryDto.LocationSourceDescriptionDto.USER_ENTERED
                        ? HosLocationDescriptionSource.USER_ENTERED
                        : HosLocationDescriptionSource.GENERATED));

            // Zero and null are both treated as "not set" and sent as null, so the server never
            // receives a trailer id or engine hours of 0.
            CreateMap<IDriverLogEntry, UpsertDriverLogEntryDto>()
            .ForMember(dest => dest.TrailerId,
                    opt => opt.MapFrom(y => y.TrailerId == 0 || y.TrailerId == null ? null : y.TrailerId))
            .ForMember(dest => dest.TotalEngineHours,
                    opt => opt.MapFrom(y => y.TotalEngineHours == 0 ? null : y.TotalEngineHours));

            // Each operation-time field reads as null when AssetOperationTimes is absent. A
            // requested duty status takes precedence over the recorded one; with neither present
            // the result is NONE.
            CreateMap<AssignmentEntryDto, IAssignmentEntry>()
                .ForMember(dest => dest.AssetOperationType,
                    opt => opt.MapFrom(y => y.AssetOperationTimes != null ?  y.AssetOperationTimes.AssetOperationType : null))
                .ForMember(dest => dest.AssetOperationTimeAssignmentStatus,
                    opt => opt.MapFrom(y => y.AssetOperationTimes != null ?  y.AssetOperationTimes.AssignmentStatus : null))
                .ForMember(dest => dest.OriginalOperatorDutyStatus,
                    opt => opt.MapFrom(y => y.RequestedOperatorDutyStatus == null
                        ? y.AssetOperationTimes != null ? y.AssetOperationTimes.OperatorDutyStatus : Dtos.HosOperatorDutyStatus.NONE
                        : y.RequestedOperatorDutyStatus));
            // This registers the same type pair again; whether AutoMapper merges it with the map
            // above or replaces it is decided at configuration time, so changes to these three
            // maps should be checked together.
            CreateMap<AssignmentEntryDto, IAssignmentEntry>()
                .ForMember(dest => dest.OriginalStartingOdometer,
                    opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.StartingOdometer : null));
            CreateMap<AssignmentEntryDto, IAssignmentEntry>()
                .ForMember(dest => dest.OriginalEndingOdometer,
                    opt => opt.MapFrom(y => y.AssetOperationTimes != null ? y.AssetOperationTimes.EndingOdometer : null));

            // A zero trailer id or odometer reading is sent as null, for example StartingOdometer
            // 0 becomes null while 1520 stays 1520.
            CreateMap<IVehicleHistoryEntryWithOdometer, AssetTripDto>()
                .ForMember(dest => dest.TrailerId,
                    opt => opt.MapFrom(y => y.TrailerId == 0 ? null : y.TrailerId))
                .ForMember(dest => dest.StartingOdometer,
                    opt => opt.MapFrom(y => y.StartingOdometer == 0 ? null : y.StartingOdometer))
                .ForMember(dest => dest.EndingOdometer,
                    opt => opt.MapFrom(y => y.EndingOdometer == 0 ? null : y.EndingOdometer));

            // Without driver logs DriverLogDates stays null rather than becoming an empty
            // sequence.
            CreateMap<AssignmentDto, IDriveTimeAssignment>()
                .ForMember(dest => dest.DriverLogDates,
                    opt => opt.MapFrom(y => y.DriverLogs != null ? y.DriverLogs.Select(log => log.LogStartedOn) : null));

            CreateMap<AssignmentDto, DomainDriveTimeAssignment>()
                .ForMember(dest => dest.DriverLogDates,
                    opt => opt.MapFrom(y => y.DriverLogs != null ? y.DriverLogs.Select(log => log.LogStartedOn) : null));
        }
    }
}
