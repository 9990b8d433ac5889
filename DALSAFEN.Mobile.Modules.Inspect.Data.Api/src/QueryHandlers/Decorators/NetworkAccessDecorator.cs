using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers.Decorators
{
    /// <summary>
    /// Wraps any online handler and short-circuits to Offline when the device lacks internet
    /// access, avoiding a request that cannot succeed.
    /// </summary>
    internal class NetworkAccessDecorator<TQuery, TResult> : IOnlineQueryHandler<TQuery, TResult>
        where TQuery : IQuery
    {
        private readonly IOnlineQueryHandler<TQuery, TResult> _baseHandler;

        public NetworkAccessDecorator(IOnlineQueryHandler<TQuery, TResult> baseHandler)
        {
            _baseHandler = baseHandler;
        }

        /// <summary>
        /// Only NetworkAccess.Internet counts as online; local or constrained access also returns
        /// Offline.
        /// </summary>
        public Task<IOnlineResult<TResult>> HandleAsync(TQuery query)
        {
            // If there is no network then we return "offline"
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return Task.FromResult(OnlineResult<TResult>.Offline);

            // Network is present, we pass this to the base handler
            return _baseHandler.HandleAsync(query);
        }
    }
}
