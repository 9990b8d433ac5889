/*
 * Behavior a checkpoint type exposes: a prompt suffix and whether answers are images.
 */
namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface ICheckpointType
    {
        string PromptSuffix { get; }
        bool IsImageType { get; }
    }
}
