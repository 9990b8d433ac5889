/*
 * Query that carries a settable user to scope its results.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public interface IQueryByUser : IQuery
    {
        IUser User { get; set; }
    }
}
