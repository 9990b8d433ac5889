/*
 * Builds the driver log edit request groups for a user, each carrying its own edit entries. The
 * request table and then the entry table are locked before reading, and both are unlocked in the
 * same order in the finally block. The user's requests are read and mapped first. Then one further
 * query per request loads and maps the entries whose EditRequestId matches that request's Id. A
 * missing query or user, or any logged exception, returns an empty sequence.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
	internal class LocalGetDriverLogEditRequestsQueryHandler : ILocalQueryHandler<IQueryByUser, IEnumerable<IDriverLogEditRequestGroup>>
	{
	    private readonly IDbConnectionProvider _dbConnectionProvider;
	    private readonly IMapper _mapper;

		public LocalGetDriverLogEditRequestsQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
		{
		    _dbConnectionProvider = dbConnectionProvider;
		    _mapper = mapper;
		}
		
		public async Task<IEnumerable<IDriverLogEditRequestGroup>> HandleAsync(IQueryByUser query)
		{
		    try
            {
                await _dbConnectionProvider.LockTable<DriverLogEditRequestRecord>();
                await _dbConnectionProvider.LockTable<DriverLogEditEntryRecord>();

			    if (query?.User != null)
			    {
			        var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
			        var editRequestRecords = await dbConnection.Table<DriverLogEditRequestRecord>().Where(record => record.OperatorId == query.User.Id)
			                .ToListAsync();
			        var editRequestGroups = _mapper.Map<IEnumerable<DomainEditRequest>>(editRequestRecords);
			        foreach (var editRequest in editRequestGroups)
			        {
			            // With two requests this runs two separate entry queries, one per request
			            // Id, and attaches each result to its own request.
			            var records = await dbConnection.Table<DriverLogEditEntryRecord>()
			                .Where(record => record.EditRequestId == editRequest.Id).ToListAsync();
			            editRequest.Entries = _mapper.Map<IEnumerable<IDriverLogEditEntry>>(records);
			        }

			        // The groups are returned as the domain request type, carrying the Entries
			        // just assigned in the loop.
			        return editRequestGroups;
			    }
			}
			catch (Exception ex)
			{
			    Log.Error(ex, $"While querying local edit requests");
			}
            finally
            {
                _dbConnectionProvider.UnlockTable<DriverLogEditRequestRecord>();
                _dbConnectionProvider.UnlockTable<DriverLogEditEntryRecord>();
            }

            return Enumerable.Empty<IDriverLogEditRequestGroup>();
		}
	}
}
