/*
 * Stores a driver's HOS rule set with a timestamp, but only when the command carries both a rule
 * set and a driver. The mapped record takes the driver's Id as OperatorId and the command's
 * Timestamp. It is added with a plain insert rather than insert-or-replace, and a missing input
 * only logs a warning.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveDatedHosRuleByDriverCommandHandler
        : ILocalCommandHandler<SaveDatedHosRuleByDriverCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveDatedHosRuleByDriverCommandHandler(
            IDbConnectionProvider dbConnectionProvider,
            IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveDatedHosRuleByDriverCommand command)
        {
            // Set only after LockTable has completed, so finally unlocks the table only when this
            // call locked it; the warning path and a failure in the connection or lock step leave
            // it alone.
            var lockedTable = false;
            try
            {
                if (command?.RuleSet != null &&
                    command?.Driver != null)
                {
                    var ruleSet =
                        _mapper.Map<HosRuleSetRecord>(command.RuleSet);

                    // These two fields come from the command, not from the mapped rule set, and
                    // overwrite whatever the mapping placed there.
                    ruleSet.OperatorId = command.Driver.Id;
                    ruleSet.Timestamp = command.Timestamp;

                    var db = await _dbConnectionProvider.GetConnectionAsync();
                    await _dbConnectionProvider.LockTable<HosRuleSetRecord>();
                    lockedTable = true;

                    await db.InsertAsync(ruleSet);
                }
                else
                {
                    Log.Warning("LocalSaveDatedHosRuleByDriverCommandHandler - "
                                + "Missing rule set or driver. " +
                                "Nothing saved");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                if (lockedTable)
                {
                    _dbConnectionProvider.UnlockTable<HosRuleSetRecord>();
                }
            }
        }
    }
}
