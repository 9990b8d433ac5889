/*
 * Contract for a handler that stores the response to a query, given the original query.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
	public interface ISaveEntityCommandHandler<TQuery, TResult> : ICommandHandler
	{
		Task SaveEntityAsync(TQuery originalQuery, TResult response);
	}
}
