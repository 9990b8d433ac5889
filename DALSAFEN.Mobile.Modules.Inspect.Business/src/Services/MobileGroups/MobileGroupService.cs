/*
 * Returns mobile groups from the local store only. GetCachedMobileGroupsAsync builds a query
 * object and passes the handler's task straight back without awaiting it, so any exception
 * surfaces when the caller awaits.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.MobileGroups
{
    internal class MobileGroupService : IMobileGroupService
    {
        private readonly ILocalQueryHandler<IGetMobileGroupsQuery, IEnumerable<IMobileGroup>> _localQueryHandler;

        public MobileGroupService(ILocalQueryHandler<IGetMobileGroupsQuery, IEnumerable<IMobileGroup>> localQueryHandler)
        {
            _localQueryHandler = localQueryHandler;
        }

        public Task<IEnumerable<IMobileGroup>> GetCachedMobileGroupsAsync()
        {
            var query = new GetMobileGroupsQuery();
            return _localQueryHandler.HandleAsync(query);
        }

        /// <summary>
        /// The query has no members, so the handler receives no filter or parameters.
        /// </summary>
        private class GetMobileGroupsQuery : IGetMobileGroupsQuery
        {

        }
    }
}
