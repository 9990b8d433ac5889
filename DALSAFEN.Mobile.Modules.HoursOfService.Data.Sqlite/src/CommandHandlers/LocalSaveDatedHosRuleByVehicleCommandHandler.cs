/*
 * Maps the command's rule set into a HosRuleSetRecord, attaches the vehicle id and the command
 * timestamp, and inserts the record into the local SQLite database while holding a lock on that
 * table from the connection provider. If input is missing, a warning is logged and nothing is
 * written. Any exception is logged rather than rethrown, so callers get a completed task either
 * way.
 */
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// <see cref="SaveDatedHosRuleByVehicleCommand"/> handler for inserting a new record in <see cref="HosRuleSetRecord"/>, iff the record does not already exist.
    /// </summary>
    internal class LocalSaveDatedHosRuleByVehicleCommandHandler : ILocalCommandHandler<SaveDatedHosRuleByVehicleCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveDatedHosRuleByVehicleCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveDatedHosRuleByVehicleCommand command)
        {
            // Set only after LockTable completes, so the finally block unlocks only a lock this
            // call took; a failure in mapping or in GetConnectionAsync leaves it false.
            var locked = false;
            try
            {
                // A null command, rule set or vehicle all take the warning branch below.
                if (command?.RuleSet != null && command?.Vehicle != null)
                {
                    var record = _mapper.Map<HosRuleSetRecord>(command.RuleSet);

                    // Map doesn't handle the foreign key or timestamp - Fill these manually
                    record.VehicleId = command.Vehicle.Id;
                    record.Timestamp = command.Timestamp;

                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    // The lock is taken after the connection is obtained, so it is held only
                    // around the insert.
                    await _dbConnectionProvider.LockTable<HosRuleSetRecord>();
                    locked = true;

                    await dbConnection.InsertAsync(record);
                }
                else
                {
                    Log.Warning($"{nameof(LocalSaveDatedHosRuleByVehicleCommandHandler)} - Missing rule set or vehicle. Nothing saved");
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            } finally
            {
                if (locked)
                {
                    _dbConnectionProvider.UnlockTable<HosRuleSetRecord>();
                }
            }
        }
    }
}
