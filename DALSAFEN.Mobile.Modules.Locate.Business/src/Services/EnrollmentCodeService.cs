/*
 * Resolves this device's enrollment code, preferring a locally stored copy and falling back to the
 * server. GetEnrollmentCodeAsync reads the device id and asks the local query handler first. Only
 * when that yields no short code does it ask the online handler. A server result is saved locally
 * under the same device id before it is returned, so later calls can be answered from local
 * storage. The two nested classes carry the device id and the code into the handlers.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    internal class EnrollmentCodeService : IEnrollmentCodeService
    {
        private readonly ILocalQueryHandler<IGetEnrollmentCode, IEnrollmentCode> _localQueryHandler;
        private readonly IOnlineQueryHandler<IGetEnrollmentCode, IEnrollmentCode> _onlineQueryHandler;
        private readonly ILocalCommandHandler<ISaveEnrollmentCode> _localCommandHandler;
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;

        public EnrollmentCodeService(ILocalQueryHandler<IGetEnrollmentCode, IEnrollmentCode> localQueryHandler,
            IOnlineQueryHandler<IGetEnrollmentCode, IEnrollmentCode> onlineQueryHandler,
            ILocalCommandHandler<ISaveEnrollmentCode> localCommandHandler,
            IDeviceInfoAccessor deviceInfoAccessor)
        {
            _localQueryHandler = localQueryHandler;
            _onlineQueryHandler = onlineQueryHandler;
            _localCommandHandler = localCommandHandler;
            _deviceInfoAccessor = deviceInfoAccessor;
        }

        public async Task<IEnrollmentCode> GetEnrollmentCodeAsync()
        {
            string deviceId = await _deviceInfoAccessor.GetDeviceId();
            GetEnrollmentCodeQuery query = new GetEnrollmentCodeQuery() { DeviceId = deviceId };
            var result = await _localQueryHandler.HandleAsync(query);
            // A stored record whose ShortCode is null or empty is treated the same as no record,
            // so it still triggers the online lookup.
            if (String.IsNullOrEmpty(result?.ShortCode))
            {
                var onlineResult = await _onlineQueryHandler.HandleAsync(query);
                // If the server returns nothing or a null Result, the local value is returned
                // unchanged, which may be null, and nothing is saved.
                if (onlineResult?.Result != null)
                {
                    // The save is awaited before the result is replaced, and it is keyed by the
                    // same device id that was used for both queries.
                    await _localCommandHandler.HandleAsync(new SaveEnrollmentCommand(onlineResult.Result, deviceId));
                    result = onlineResult.Result;
                }
            }

            return result;
        }

        private class GetEnrollmentCodeQuery : IGetEnrollmentCode
        {
            public string DeviceId { get; set; }
        }

        private class SaveEnrollmentCommand : ISaveEnrollmentCode
        {
            public SaveEnrollmentCommand(IEnrollmentCode code, string deviceID)
            {
                EnrollmentCode = code;
                DeviceId = deviceID;
            }

            public IEnrollmentCode EnrollmentCode { get; set; }
            public string DeviceId { get; set; }
        }
    }
}
