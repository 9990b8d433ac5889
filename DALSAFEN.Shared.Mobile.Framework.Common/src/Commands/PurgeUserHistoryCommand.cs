/*
 * Command that carries a user and a cutoff time for purging that user's history. The parameterless
 * constructor leaves User null and OldestAllowedHistory at the default DateTimeOffset value.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    public class PurgeUserHistoryCommand<T> : ICommand
    {
        public IUser User { get; set; }
        public DateTimeOffset OldestAllowedHistory { get; set; }

        public PurgeUserHistoryCommand()
        {

        }

        public PurgeUserHistoryCommand(IUser user, DateTimeOffset oldestAllowedHistory)
        {
            User = user;
            OldestAllowedHistory = oldestAllowedHistory;
        }

    }
}
