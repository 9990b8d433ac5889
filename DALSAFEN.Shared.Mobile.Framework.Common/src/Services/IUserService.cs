/*
 * Fetches a user asynchronously by operator id.
 */
using System.Threading.Tasks;

using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
	public interface IUserService
	{
		Task<IUser> GetUserAsync(int operatorId);
	}
}
