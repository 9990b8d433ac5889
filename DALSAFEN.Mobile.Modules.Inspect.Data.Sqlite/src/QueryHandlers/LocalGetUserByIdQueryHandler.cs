/*
 * Loads a stored user by id and maps it through AutoMapper to a LoginUser, returning null when no
 * row has that id.
 */
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetUserByIdQueryHandler : ILocalQueryHandler<GetUserByIdQuery, IUser>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetUserByIdQueryHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IUser> HandleAsync(GetUserByIdQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();

            // Only the first row with a matching Id is read.
            var user = await connection.Table<User>().FirstOrDefaultAsync(x => x.Id == query.Id);

            if (user == null)
                return null;

            // The fields copied from the User row to LoginUser depend entirely on the injected
            // mapper's configuration.
            return _mapper.Map<LoginUser>(user);
        }

    }
}
