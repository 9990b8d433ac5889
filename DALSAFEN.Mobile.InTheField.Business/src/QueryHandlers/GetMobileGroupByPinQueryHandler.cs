/*
 * Looks up a mobile group by PIN online first. It falls back to the local copy when the call is
 * offline or unsuccessful, and stores every successful online result locally for later offline
 * use.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.InTheField.Business.QueryHandlers
{
    internal class GetMobileGroupByPinQueryHandler : IOnlineThenLocalQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup>
    {
        /// <summary>
        /// Private carrier that hands the fetched group to the local save handler.
        /// </summary>
        private class SaveCommand : ISaveMobileGroupCommand
        {
            public IMobileGroup MobileGroup { get; set; }
        }

        private readonly IOnlineQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup> _onlineQueryHandler;
        private readonly ILocalQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup> _localQueryHandler;
        private readonly ILocalCommandHandler<ISaveMobileGroupCommand> _localSaveHandler;

        public GetMobileGroupByPinQueryHandler(IOnlineQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup> onlineQueryHandler, ILocalQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup> localQueryHandler, ILocalCommandHandler<ISaveMobileGroupCommand> localSaveHandler)
        {
            _onlineQueryHandler = onlineQueryHandler;
            _localQueryHandler = localQueryHandler;
            _localSaveHandler = localSaveHandler;
        }

        public async Task<IMobileGroup> HandleAsync(IGetMobileGroupByPinQuery query)
        {
            var onlineResult = await _onlineQueryHandler.HandleAsync(query);
            // On fallback, the local result is returned as is, possibly null. Nothing is written
            // to the local store.
            if (onlineResult.IsOffine || !onlineResult.IsSuccessful)
            {
                return await _localQueryHandler.HandleAsync(query);

            }
            
            // The save finishes before the group is returned. A failure here propagates, so the
            // caller gets no result even though the online lookup succeeded.
            await _localSaveHandler.HandleAsync(new SaveCommand { MobileGroup = onlineResult.Result });
            return onlineResult.Result;
        }
    }
}
