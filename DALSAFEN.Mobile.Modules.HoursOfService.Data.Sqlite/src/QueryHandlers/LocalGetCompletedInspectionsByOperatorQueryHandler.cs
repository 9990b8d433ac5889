/*
 * Reads every completed inspection stored locally for the user named in the query, holding a table
 * lock on the inspection table while it reads. The lock is taken before the connection is fetched
 * and released in the finally block whichever way the method exits. Callers get either the array
 * of matches or, after a logged exception, an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
	internal class LocalGetCompletedInspectionsByOperatorQueryHandler : ILocalQueryHandler<IQueryByUser, IEnumerable<ICompletedInspection>>
	{
	    private readonly IDbConnectionProvider _dbConnectionProvider;

		public LocalGetCompletedInspectionsByOperatorQueryHandler(IDbConnectionProvider dbConnectionProvider)
		{
		    _dbConnectionProvider = dbConnectionProvider;
		}
		
		public async Task<IEnumerable<ICompletedInspection>> HandleAsync(IQueryByUser query)
		{
		    try
		    {
		        await _dbConnectionProvider.LockTable<CompletedInspectionRecord>();
		        var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                // A null query or user falls back to operator id 0, so only records stored with
                // that id are returned.
                var operatorId = query?.User?.Id ?? 0;
                return await dbConnection.Table<CompletedInspectionRecord>().Where(inspection => inspection.OperatorId == operatorId).ToArrayAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While querying local completed HOS inspections");
            }
            finally
            {
                _dbConnectionProvider?.UnlockTable<CompletedInspectionRecord>();
            }

            return Enumerable.Empty<ICompletedInspection>();
		}
	}
}
