/*
 * Contract for a handler that answers a TQuery online, wrapping the TResult in an online result.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface IOnlineQueryHandler<TQuery, TResult> : IQueryHandler
        where TQuery : IQuery
    {
        Task<IOnlineResult<TResult>> HandleAsync(TQuery query);
    }
}
