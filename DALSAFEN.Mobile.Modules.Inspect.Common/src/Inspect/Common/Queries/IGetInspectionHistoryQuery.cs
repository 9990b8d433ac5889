using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for the device's recent inspection history.
    /// </summary>
    public interface IGetInspectionHistoryQuery : IQuery
    {
    }
}
