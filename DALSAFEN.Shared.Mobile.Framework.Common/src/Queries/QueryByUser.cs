/*
 * Query scoped to a user; the parameterless constructor leaves User null until it is set.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public class QueryByUser : IQueryByUser
    {
        public IUser User { get; set; }

        public QueryByUser()
        {
        }

        public QueryByUser(IUser user)
        {
            User = user;
        }
    }
}
