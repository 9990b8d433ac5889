/*
 * Loads every operator edit stored locally for one operator and converts the rows to IOperatorEdit
 * through AutoMapper. No table lock is taken. A failure in either the query or the mapping is
 * logged, and an empty sequence is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetOperatorEditsByOperatorQueryHandler : ILocalQueryHandler<GetOperatorEditsByOperatorQuery, IEnumerable<IOperatorEdit>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalGetOperatorEditsByOperatorQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<IOperatorEdit>> HandleAsync(GetOperatorEditsByOperatorQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                // Rows are read into an array first, so the mapping runs on loaded records rather
                // than on a pending database query.
                OperatorEditRecord[] records = await dbConnection.Table<OperatorEditRecord>()
                    .Where(record => record.OperatorId == query.OperatorId)
                    .ToArrayAsync();

                // An operator with no edits yields an empty array, which maps to an empty
                // sequence.
                return _mapper.Map<IEnumerable<IOperatorEdit>>(records);
            }
            catch (Exception ex)
            {
                Log.Error(ex, null);
            }
            return Enumerable.Empty<IOperatorEdit>();
        }
    }
}
