/*
 * Contract for a handler that runs a query online and then locally, returning a TResult.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface IOnlineThenLocalQueryHandler<TQuery, TResult> : IQueryHandler
        where TQuery : IQuery
    {
        Task<TResult> HandleAsync(TQuery query);
    }
}
