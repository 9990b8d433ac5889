/*
 * Begins an operator session. It asks the online handler first and falls back to the locally
 * stored user when the online call is offline or unsuccessful. A successful online result is saved
 * locally together with the PIN and mobile group from the query.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business.QueryHandlers
{
    internal class BeginSessionQueryHandler : IOnlineThenLocalQueryHandler<IBeginSessionQuery, IUserLoginAttempt>
    {
        /// <summary>
        /// Private carrier that passes the user, PIN and group to the local save handler.
        /// </summary>
        private class SaveCommand : ISaveUserCommand
        {
            public IUser User { get; set; }
            public string Pin { get; set; }
            public int MobileGroupId { get; set; }
        }

        private readonly IOnlineQueryHandler<IBeginSessionQuery, IUser> _onlineQueryHandler;
        private readonly ILocalQueryHandler<IBeginSessionQuery, IUser> _localQueryHandler; 
        private readonly ILocalCommandHandler<ISaveUserCommand> _localSaveHandler;

        public BeginSessionQueryHandler(IOnlineQueryHandler<IBeginSessionQuery, IUser> onlineQueryHandler, ILocalQueryHandler<IBeginSessionQuery, IUser> localQueryHandler, ILocalCommandHandler<ISaveUserCommand> localSaveHandler)
        {
            _onlineQueryHandler = onlineQueryHandler;
            _localQueryHandler = localQueryHandler;
            _localSaveHandler = localSaveHandler;
        }

        public async Task<IUserLoginAttempt> HandleAsync(IBeginSessionQuery query)
        {
            var onlineResult = await _onlineQueryHandler.HandleAsync(query);
            // An unauthorized reply returns at once, before the fallback check. A rejected login
            // therefore never reaches the local store and is never saved.
            if (onlineResult.IsUnauthorized)
            {
                return new UserLoginAttempt {IsUnauthorized = true, User = onlineResult.Result};
            }
            // Offline or failed calls take whatever user the local handler returns. The attempt is
            // marked as not unauthorized even if that user is absent.
            if (onlineResult.IsOffine || !onlineResult.IsSuccessful)
            {
                var result = await _localQueryHandler.HandleAsync(query);
                return new UserLoginAttempt { IsUnauthorized = false, User = result};
            }
            else
            {
                // The save is awaited before returning. If it throws, the exception propagates and
                // no attempt is returned, even though the online call succeeded.
                await _localSaveHandler.HandleAsync(new SaveCommand { User = onlineResult.Result, Pin = query.OperatorPin, MobileGroupId = query.MobileGroupId});
                return new UserLoginAttempt { IsUnauthorized = false, User = onlineResult.Result };
            }
        }
    }
}
