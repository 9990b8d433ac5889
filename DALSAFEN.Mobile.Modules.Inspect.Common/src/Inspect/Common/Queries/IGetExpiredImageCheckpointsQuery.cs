using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    /// <summary>
    /// Asks for the checkpoints of expired inspections whose image files are still on the device.
    /// </summary>
    public interface IGetExpiredImageCheckpointsQuery : IQuery
    {
    }
}
