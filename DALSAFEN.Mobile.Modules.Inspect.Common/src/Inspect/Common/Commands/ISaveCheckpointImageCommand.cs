/*
 * Command linking a local image file to a server inspection id and server component id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface ISaveCheckpointImageCommand : ICommand
    {
        string LocalImageFilename { get; }
        int InspectionServerId { get; }
        int ComponentServerId { get; }
    }
}
