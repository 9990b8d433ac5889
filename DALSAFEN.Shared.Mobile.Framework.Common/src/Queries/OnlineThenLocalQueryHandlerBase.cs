/*
 * Answers a query from the online handler when it succeeds, saving the fetched entity locally.
 * Otherwise it falls back to the local handler.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public abstract class OnlineThenLocalQueryHandlerBase<TQuery, TEntity> : IOnlineThenLocalQueryHandler<TQuery, TEntity>
        where TQuery : IQuery
    {
        private readonly IOnlineQueryHandler<TQuery, TEntity> _onlineQueryHandler;
        private readonly ILocalQueryHandler<TQuery, TEntity> _localQueryHandler;
        private readonly ILocalCommandHandler<SaveEntityCommand<TEntity>> _localSaveHandler;

        public OnlineThenLocalQueryHandlerBase(
            IOnlineQueryHandler<TQuery, TEntity> onlineQueryHandler,
            ILocalQueryHandler<TQuery, TEntity> localQueryHandler,
            ILocalCommandHandler<SaveEntityCommand<TEntity>> localSaveHandler)
        {
            _onlineQueryHandler = onlineQueryHandler;
            _localQueryHandler = localQueryHandler;
            _localSaveHandler = localSaveHandler;
        }

        public async Task<TEntity> HandleAsync(TQuery query)
        {
            var onlineResult = await _onlineQueryHandler.HandleAsync(query);
            // Offline and any unsuccessful result, including unauthorized, fall back to local
            // data, so no online failure reaches the caller.
            if (onlineResult.IsOffine || !onlineResult.IsSuccessful)
            {
                return await _localQueryHandler.HandleAsync(query);
            }

            // The save is awaited before returning, so the local copy is updated first. A save
            // handler that throws makes the whole query fail even though online data arrived.
            var saveCommand =  new SaveEntityCommand<TEntity>(onlineResult.Result, query);
            await _localSaveHandler.HandleAsync(saveCommand);
            return onlineResult.Result;
        }
    }
}
