/*
 * Command naming a checkpoint whose image was deleted and the time it happened.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface IRemoveCheckpointImageCommand: ICommand
    {
        int CheckpointId { get; }
        DateTime ImageDeletedOn { get; }
    }
}
