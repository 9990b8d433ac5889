using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for the ids of the inspections that have checkpoint images still to upload.
    /// </summary>
    public interface IGetCheckpointIdsForSyncQuery : IQuery
    {
    }
}
