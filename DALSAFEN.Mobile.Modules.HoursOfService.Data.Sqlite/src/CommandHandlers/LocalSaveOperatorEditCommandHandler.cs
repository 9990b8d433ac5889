/*
 * Appends one operator edit to the local store: the command's entity is mapped to an
 * OperatorEditRecord and inserted.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveOperatorEditCommandHandler : ILocalCommandHandler<SaveEntityCommand<IOperatorEdit>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveOperatorEditCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveEntityCommand<IOperatorEdit> command)
        {
            try
            {
                // A null command or null entity writes nothing and logs nothing.
                if (command?.Entity != null)
                {
                    var connection = await _dbConnectionProvider.GetConnectionAsync();
                    var editRecord = _mapper.Map<OperatorEditRecord>(command.Entity);
                    // The edit is always inserted as a new row, with no delete or update, and no
                    // table lock is taken. Any mapping or insert failure is logged by the catch
                    // below and not rethrown.
                    await connection.InsertAsync(editRecord);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }
    }
}
