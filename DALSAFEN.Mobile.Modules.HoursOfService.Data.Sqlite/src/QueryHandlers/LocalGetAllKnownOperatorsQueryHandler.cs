/*
 * Loads every row of the local known-operator table and maps the rows to IUser objects through the
 * injected AutoMapper instance. Unlike the air-mile handler, it takes no table lock around the
 * read. Any failure, whether in the read or in the mapping, is logged and answered with an empty
 * sequence instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AutoMapper;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
  internal class LocalGetAllKnownOperatorsQueryHandler : ILocalQueryHandler<GetAllKnownOperatorsQuery, IEnumerable<IUser>>
  {
    public LocalGetAllKnownOperatorsQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
    {
      _dbConnectionProvider = dbConnectionProvider;
      _mapper = mapper;
    }

    public async Task<IEnumerable<IUser>> HandleAsync(GetAllKnownOperatorsQuery query)
    {
      try
      {
        var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
        // There is no filter or ordering, so the result holds one user per stored row, in whatever
        // order the table returns them.
        KnownOperatorTableRecord[] dbResults = await dbConnection.Table<KnownOperatorTableRecord>().ToArrayAsync();
        return _mapper.Map<IEnumerable<IUser>>(dbResults);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While getting list of known operators");
      }

      return Enumerable.Empty<IUser>();
    }

    private readonly IDbConnectionProvider _dbConnectionProvider;
    private readonly IMapper _mapper;
  }
}
