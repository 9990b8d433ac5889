using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for the ids of local inspections still waiting to be uploaded.
    /// </summary>
    public interface IGetInspectionIdsForSyncQuery : IQuery
    {
    }
}
