using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for the inspections whose upload failed.
    /// </summary>
    public interface IGetFailedInspectionIdsForSyncQuery : IQuery
    {
    }
}
