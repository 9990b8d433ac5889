/*
 * Query handler that returns its result directly instead of through a Task.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface ISynchronousQueryHandler<TQuery, TResult>
        where TQuery : IQuery
    {
        TResult Handle(TQuery query);
    }
}
