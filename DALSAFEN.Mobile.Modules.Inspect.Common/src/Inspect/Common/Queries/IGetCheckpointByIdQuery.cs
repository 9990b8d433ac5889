/*
 * Query for one checkpoint by its id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public interface IGetCheckpointByIdQuery: IQuery
    {
        int CheckpointId { get; }
    }
}
