/*
 * Signs an operator in offline by finding a stored user in the requested mobile group whose PIN
 * matches, then returns a stub IUser with id, name, image and module scopes. The PIN is hashed
 * first, so the stored value may be either the plain PIN or its hash. No match gives null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetUserByPinQueryHandler : ILocalQueryHandler<IBeginSessionQuery, IUser>
    {

        private readonly IDbConnectionProvider _connectionProvider;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IHashService _hashService;

        public LocalGetUserByPinQueryHandler(IDbConnectionProvider connectionProvider, ISecurityContextAccessor securityContextAccessor, IHashService hashService)
        {
            _connectionProvider = connectionProvider;
            _securityContextAccessor = securityContextAccessor;
            _hashService = hashService;
        }

        public async Task<IUser> HandleAsync(IBeginSessionQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();

            var hashedPin = _hashService.Hash(query.OperatorPin);
            // Both filters must hold: the PIN, plain or hashed, and the same MobileGroupId. The
            // same PIN in another group does not match.
            var user = await connection.Table<User>().Where(usr => usr.Pin == query.OperatorPin || usr.Pin == hashedPin).Where(usr => usr.MobileGroupId == query.MobileGroupId).FirstOrDefaultAsync();

            if (user == null)
                return null;

            // Scopes come from splitting AuthorizedModulesList on single spaces. For example, "a
            // b" gives a and b, two spaces in a row give an empty entry, and a null list leaves
            // the scopes null.
            return new StubUser()
            {
                Id = user.Id,
                Name = user.Name,
                ImageUrl = user.ImageUrl,
                MobileGroupScopes = user.AuthorizedModulesList?.Split(new char[] { ' ' })
            };
        }

        private class StubUser : IUser
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public string ImageUrl { get; set; }
            /// <summary>
            /// Token is always null and UserScopes is never set here, so a user found this way
            /// carries no token.
            /// </summary>
            public string Token { get { return null; } }
            public IEnumerable<string> MobileGroupScopes { get; set; }
            public IEnumerable<string> UserScopes { get; set; }
        }

    }
}
