/*
 * Defines the AutoMapper maps between the SQLite row types, the domain types and the shared
 * location, device-status and MQTT interfaces. The query handlers rely on the row-to-domain maps
 * when they read tables, and the interface-to-row maps build row objects from incoming data. Each
 * destination member passed to Ignore is left at its default value by the map and has to be filled
 * in some other way.
 */
using AutoMapper;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // A HealthCheck row built from an ILocation keeps Id 0, a null BatteryPercent and
            // LastUploadedTimestamp, a UserId of 0 and a default LastLocationTimestamp.
            CreateMap<ILocation, HealthCheck>()
                .ForMember(destination => destination.Id, options => options.Ignore())
                .ForMember(destination => destination.BatteryPercent, options => options.Ignore())
                .ForMember(destination => destination.LastLocationTimestamp, options => options.Ignore())
                .ForMember(destination => destination.LastUploadedTimestamp, options => options.Ignore())
                .ForMember(destination => destination.UserId, options => options.Ignore());

            CreateMap<HealthCheck, DomainHealthCheck>()
                .ForMember(destination => destination.Uploaded, options => options.Ignore());

            CreateMap<ILocation, LocationServiceStatus>()
                .ForMember(destination => destination.ServiceEnabled, options => options.Ignore())
                .ForMember(destination => destination.FullPermissionGiven, options => options.Ignore())
                .ForMember(destination => destination.UploadedTimestamp, options => options.Ignore())
                .ForMember(destination => destination.Id, options => options.Ignore())
                .ForMember(destination => destination.BatteryPercent, options => options.Ignore())
                .ForMember(destination => destination.UserId, options => options.Ignore());

            // AfterMap runs after the member copy and stores Moving as a nullable int, so a null
            // state stays null here, unlike the insert paths in SynchronousDeviceStatusService,
            // which store Unknown.
            CreateMap<IDeviceStatus, DeviceStatus>()
                .ForMember(destination => destination.Id, options => options.Ignore())
                .AfterMap((source, record) => record.Moving = (int?)source.Moving);

            // LocationServiceStatus derives from the DeviceStatus row, but it still needs its own
            // map to reach DomainDeviceStatus.
            CreateMap<LocationServiceStatus, DomainDeviceStatus>();

            CreateMap<DeviceStatus, DomainDeviceStatus>();

            CreateMap<IMqttMessage, MqttMessageStat>()
                .ForMember(destination => destination.Id, options => options.Ignore())
                .ForMember(destination => destination.IsHttp, options => options.Ignore());

            CreateMap<EnrollmentCode, DomainEnrollmentCode>();
        }
    }
}
