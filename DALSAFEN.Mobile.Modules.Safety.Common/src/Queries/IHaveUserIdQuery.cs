using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Safety.Common.Queries
{
    /// <summary>
    /// A query made for one user.
    /// </summary>
    public interface IHaveUserIdQuery : IQuery
    {
        int UserID { get; }
    }
}
