/*
 * Replaces the stored motor-carrier list of one user with the list in the command. First every row
 * with the command's UserId is deleted, then each carrier in the command is mapped to a record and
 * inserted. The table is locked across the delete and insert and unlocked in finally, also after a
 * failure. Exceptions are logged and not rethrown, so a failure after the delete can leave the
 * user with fewer rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveMotorCarrierListCommandHandler : ILocalCommandHandler<ISaveMotorCarrierListCommand>
    {
        #region - Private members -

        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        #endregion

        #region - Construction -

        public LocalSaveMotorCarrierListCommandHandler(IDbConnectionProvider dbConnectionProvider, 
            IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        #endregion

        public async Task HandleAsync(ISaveMotorCarrierListCommand command)
        {
            try
            {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<MotorCarrierForOperatorRecord>();
        
                // The delete runs before the list is checked, so a null or empty MotorCarriers
                // list leaves the user with no carrier rows.
                await dbConnection.Table<MotorCarrierForOperatorRecord>()
                    .DeleteAsync(record => record.UserId == command.UserId);
        
                if (command?.MotorCarriers?.Any() == true)
                {
                    // AfterMap sets each record's UserId to the command's, whatever the mapper
                    // fills in, so the inserted rows are the ones a later delete for this user
                    // removes.
                    var motorCarriers = command.MotorCarriers.Select(carrier =>
                        _mapper.Map<IMotorCarrier, MotorCarrierForOperatorRecord>(carrier,
                            options => options.AfterMap((source, record) => record.UserId = command.UserId)));
                    // InsertAllAsync returns the number of rows inserted. A result of zero is
                    // logged only as information.
                    if (await dbConnection.InsertAllAsync(motorCarriers) == 0)
                    {
                        Log.Info("No motor carriers recorded");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed updating local list of motor carriers");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<MotorCarrierForOperatorRecord>();
            }
        }
    }
}
