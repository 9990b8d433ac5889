/*
 * Looks up a user by operator id by wrapping the id in a GetUserByIdQuery and passing it to the
 * command query runner as a local query, returning the runner's task directly.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    class UserService : IUserService
    {
        private readonly ICommandQueryRunner _runner;

        public UserService(ICommandQueryRunner runner)
        {
            _runner = runner;
        }

        public Task<IUser> GetUserAsync(int operatorId)
        {
            return _runner.HandleLocalQuery<GetUserByIdQuery, IUser>(
                        new GetUserByIdQuery
                        {
                            Id = operatorId
                        });
        }
    }
}
