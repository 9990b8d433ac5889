/*
 * Stores a user in the local User table. It inserts a row when the Id is new and otherwise
 * overwrites the group, PIN, name, image and scopes. The PIN is passed through the hash service
 * before storage, and the group scopes are stored as one space-separated string. There is no
 * exception handling here, so failures reach the caller.
 */
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveUserCommandHandler : ILocalCommandHandler<ISaveUserCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IHashService _hashService;

        public LocalSaveUserCommandHandler(IDbConnectionProvider connectionProvider, IHashService hashService)
        {
            _connectionProvider = connectionProvider;
            _hashService = hashService;
        }

        public async Task HandleAsync(ISaveUserCommand command)
        {
            if (command.User == null)
                return;

            var dbConnection = await _connectionProvider.GetConnectionAsync();

            var savedUser = await dbConnection.Table<User>().Where(usr => usr.Id == command.User.Id).FirstOrDefaultAsync();

            // The hash is computed once before the branch, so both insert and update store the
            // hashed PIN and never the plain one from the command.
            var hashedPin = _hashService.Hash(command.Pin);

            if (savedUser == null)
            {
                savedUser = new User()
                {
                    Id = command.User.Id,
                    MobileGroupId = command.MobileGroupId,
                    Pin = hashedPin,
                    Name = command.User.Name,
                    ImageUrl = command.User.ImageUrl,
                    AuthorizedModulesList = string.Join(" ", command.User.MobileGroupScopes ?? Enumerable.Empty<string>())
                };

                await dbConnection.InsertAsync(savedUser);
                return;
            }

            // MobileGroupId comes from the command, not from the user model, so an existing row
            // takes the group of the current save.
            savedUser.MobileGroupId = command.MobileGroupId;
            savedUser.Pin = hashedPin;
            savedUser.Name = command.User.Name;
            savedUser.ImageUrl = command.User.ImageUrl;
            // Scopes become one space-joined string, so ["a","b"] gives "a b". A null list stores
            // an empty string, replacing whatever was saved before.
            savedUser.AuthorizedModulesList = string.Join(" ", command.User.MobileGroupScopes ?? Enumerable.Empty<string>());

            await dbConnection.UpdateAsync(savedUser);
        }
    }
}
