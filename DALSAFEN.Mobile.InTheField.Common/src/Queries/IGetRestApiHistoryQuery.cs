using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.InTheField.Common.Queries
{
    /// <summary>
    /// Carries no parameters: its handler returns every stored REST call.
    /// </summary>
    public interface IGetRestApiHistoryQuery : IQuery
    {
    }
}
