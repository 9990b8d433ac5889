/*
 * Declares an asynchronous list of states as display-name-and-id pairs and a conditional refresh
 * of its cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IStateListService
	{
		Task<IEnumerable<IHasDisplayNameAndId>> GetStateListAsync();

		Task RefreshStateListCacheIfNeeded();
	}
}
