/*
 * Query contract exposing one get-only company PIN string.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.InTheField.Common.Queries
{
    public interface IGetMobileGroupByPinQuery : IQuery
    {
        string CompanyPIN { get; }
    }
}
