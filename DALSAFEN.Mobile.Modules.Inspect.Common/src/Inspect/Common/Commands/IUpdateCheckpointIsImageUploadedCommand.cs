/*
 * Command naming a checkpoint and its image upload time; the time is nullable.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface IUpdateCheckpointIsImageUploadedCommand : ICommand
    {
        int CheckpointId { get; }
        DateTime? ImageUploadedOn { get; }
    }
}
