/*
 * Registers the module's online command and query handlers with the dependency container, each
 * interface mapped to its implementation as a transient. Because every resolution builds a new
 * handler, each OnlineSaveDeviceStatusCommandHandler creates its own MQTT client on its first
 * send, while the uploader stays shared through the base class's static field.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers;
using DALSAFEN.Mobile.Modules.Locate.Data.Api.QueryHandlers;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            container.RegisterTransient<IOnlineCommandHandler<IRegisterPushNotificationTokenCommand>, OnlineRegisterPushNotificationTokenCommandHandler>();            
            container.RegisterTransient<IOnlineCommandHandler<ISaveDeviceStatusCommand>, OnlineSaveDeviceStatusCommandHandler>();
            container.RegisterTransient<IOnlineCommandHandler<ISaveSettingChangeCommand>, OnlineSaveSettingChangeCommandHandler>();
            container.RegisterTransient<IOnlineCommandHandler<IUpdateHealthCheckCommand>, OnlineUpdateHealthCheckCommandHandler>();


            container.RegisterTransient<IOnlineQueryHandler<IGetEnrollmentCode, IEnrollmentCode>, OnlineGetEnrollmentCodeQueryHandler>();
            // The bool? result is true when paired and false on a 404. Offline and failed results
            // carry no value.
            container.RegisterTransient<IOnlineQueryHandler<IGetEnrollmentPairStatusQuery, bool?>, OnlineEnrollmentPairStatusQueryHandler>();

            container.RegisterTransient<IOnlineCommandHandler<SaveMqttMessageSummaryCommand>, OnlineSaveMqttMessageSummaryCommandHandler>();
        }
    }
}
