/*
 * Routes commands and queries to handlers resolved from the dependency container. Each call looks
 * up the handler interface closed over the message's compile-time type, and over the result type R
 * for queries. The handler is resolved anew on each call, so its registered lifestyle decides
 * whether it is reused. The handler's task is returned directly. The user helpers wrap data or a
 * user in framework command and query types and dispatch them the same way.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Shared.Mobile.Framework.DependencyInjector
{
    public class CommandQueryRunner : ICommandQueryRunner
    {
        private IDependencyContainer _container;

        public CommandQueryRunner(IDependencyContainer container)
        {
            _container = container;
        }

        public Task HandleLocalCommand<T>(T command)
            where T : ICommand
        {
            // The lookup uses the static type T, not the runtime type, so a command passed as a
            // base type needs a handler for that base type.
            return _container.GetInstance<ILocalCommandHandler<T>>().HandleAsync(command);
        }

        public Task<R> HandleLocalQuery<T, R>(T query)
            where T : IQuery
        {
            return _container.GetInstance<ILocalQueryHandler<T, R>>().HandleAsync(query);
        }

        public Task<IOnlineResult> HandleOnlineCommand<T>(T command)
            where T : ICommand
        {
            return _container.GetInstance<IOnlineCommandHandler<T>>().HandleAsync(command);
        }

        public Task<IOnlineResult<R>> HandleOnlineQuery<T, R>(T query)
            where T : IQuery
        {
            return _container.GetInstance<IOnlineQueryHandler<T, R>>().HandleAsync(query);
        }

        public Task<R> HandleOnlineThenLocalQuery<T, R>(T query) where T : IQuery
        {
            return _container.GetInstance<IOnlineThenLocalQueryHandler<T, R>>().HandleAsync(query);
        }

        public Task HandleLocalSaveCommandForUserAsync<T>(T data, IUser user)
        {
            // T is inferred here as SaveEntityCommand<T>, so the handler needed is
            // ILocalCommandHandler<SaveEntityCommand<T>>. The second argument is passed as null.
            return HandleLocalCommand(
                new SaveEntityCommand<T>(data, null, user));
        }

        public Task<T> HandleLocalQueryByUserAsync<T>(IUser user)
        {
            var query = new QueryByUser(user);
            // The query is dispatched as IQueryByUser, so the handler must be registered as
            // ILocalQueryHandler<IQueryByUser, T>, not under QueryByUser.
            return HandleLocalQuery<IQueryByUser, T>(query);
        }

        public Task PurgeLocalUserDataOlderThanAsync<T>(IUser user, System.DateTimeOffset oldestTokeep)
        {
            // Dispatched as PurgeUserHistoryCommand<T>, so each entity type T needs its own local
            // handler.
            var command = new PurgeUserHistoryCommand<T>(user, oldestTokeep);
            return HandleLocalCommand(command);
        }
    }
}
