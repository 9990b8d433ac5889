/*
 * Contract for a handler that answers a TQuery from local data, returning a TResult.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface ILocalQueryHandler<TQuery, TResult> : IQueryHandler
        where TQuery : IQuery
    {
        Task<TResult> HandleAsync(TQuery query);
    }
}
