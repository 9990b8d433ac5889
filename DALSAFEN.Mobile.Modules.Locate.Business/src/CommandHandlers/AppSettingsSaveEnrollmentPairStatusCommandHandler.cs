using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.CommandHandlers
{
    internal class AppSettingsSaveEnrollmentPairStatusCommandHandler : ILocalCommandHandler<ISaveEnrollmentPairStatusCommand>
    {
        private IApplicationPropertiesManager<DomainEnrollmentPairStatus> _manager;

        public AppSettingsSaveEnrollmentPairStatusCommandHandler(IApplicationPropertiesManager<DomainEnrollmentPairStatus> manager)
        {
            _manager = manager;
        }

        public Task HandleAsync(ISaveEnrollmentPairStatusCommand command)
        {
            var status = new DomainEnrollmentPairStatus()
            {
                DeviceId = command?.Status?.DeviceId,
                PairedStatus = command?.Status?.PairedStatus,
                Timestamp = command?.Status?.Timestamp ?? DateTimeOffset.MinValue
            };

            return _manager.SaveAsync(typeof(DomainEnrollmentPairStatus).FullName, status);
        }
    }
}
