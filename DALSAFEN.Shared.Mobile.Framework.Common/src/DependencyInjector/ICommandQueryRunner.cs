using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
	/// <summary>
	/// Single entry point that routes commands and queries to their registered handlers by type.
	/// </summary>
	public interface ICommandQueryRunner
	{
		/// <summary>
		/// Handles the local command.
		/// </summary>
		/// <returns>The local command.</returns>
		/// <param name="command">Command.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		Task HandleLocalCommand<T>(T command) where T : ICommand;

        /// <summary>
        /// Handles the online command.
        /// </summary>
        /// <returns>The online command.</returns>
        /// <param name="command">Command.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        Task<IOnlineResult> HandleOnlineCommand<T>(T command) where T : ICommand;

        /// <summary>
        /// Handles the local query.
        /// </summary>
        /// <returns>The local query.</returns>
        /// <param name="query">Query.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <typeparam name="R">The 2nd type parameter.</typeparam>
        Task<R> HandleLocalQuery<T, R>(T query) where T : IQuery;

        /// <summary>
        /// Handles the online query
        /// </summary>
        /// <returns>The online query.</returns>
        /// <param name="query">Query.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <typeparam name="R">The 2nd type parameter.</typeparam>
        Task<IOnlineResult<R>> HandleOnlineQuery<T, R>(T query) where T : IQuery;

        /// <summary>
        /// Handle an Online Query (which will save locally), and then proceed to handle any local queries
        /// </summary>
        /// <returns>The online then local query.</returns>
        /// <param name="query">Query.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <typeparam name="R">The 2nd type parameter.</typeparam>
        Task<R> HandleOnlineThenLocalQuery<T, R>(T query) where T : IQuery;

        /// <summary>
        /// The typed calls below take data and user directly instead of wrapping them in a command
        /// or query.
        /// </summary>
        Task HandleLocalSaveCommandForUserAsync<T>(T data, IUser user);
        Task<T> HandleLocalQueryByUserAsync<T>(IUser user);

        /// <summary>
        /// Removes local data of type T for this user that is older than oldestTokeep.
        /// </summary>
        Task PurgeLocalUserDataOlderThanAsync<T>(IUser user, DateTimeOffset oldestTokeep);
    }
}
