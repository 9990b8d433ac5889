using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    /// <summary>
    /// Deletes the expired inspections and their components and checkpoints.
    /// </summary>
    public interface IPurgeExpiredInspectionsCommand : ICommand
    {
    }
}
