/*
 * Template checkpoint that carries its dependent checkpoints and the response those dependents
 * depend on.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates
{
    public interface IFormTemplateCheckpointWithDependencies: IFormTemplateCheckpoint
    {
        string DependencyResponse { get; }
        IEnumerable<IFormTemplateCheckpoint> Dependencies { get; }
    }
}
