/*
 * Stores a record that the 150 air-mile distance was exceeded. It maps the command to an
 * AirMileExemptionExceededRecord with AutoMapper and writes it with InsertOrReplaceAsync, so a
 * record with an existing primary key overwrites the stored row. The table lock is taken before
 * the connection is fetched and is released in finally; errors are logged, not rethrown.
 */
using AutoMapper;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalMarkAirMileExemptionAsExceededCommandHandler : ILocalCommandHandler<MarkAirMileExemptionAsExceededCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalMarkAirMileExemptionAsExceededCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper) {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(MarkAirMileExemptionAsExceededCommand command) {
            try {
                await _dbConnectionProvider.LockTable<AirMileExemptionExceededRecord>();

                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                var record = _mapper.Map<AirMileExemptionExceededRecord>(command);

                // InsertOrReplace makes the call repeatable: sending the same key twice leaves one
                // row holding the latest values.
                await dbConnection.InsertOrReplaceAsync(record);
            } catch (Exception e) {
                Log.Error(e, $"While saving 150 Air Mile distance exceeded");
            }
            finally {
                _dbConnectionProvider.UnlockTable<AirMileExemptionExceededRecord>();
            }
        }
    }
}
