/*
 * Read-only template component: name, icon, sort order, a mechanic signature URL, and its
 * checkpoints.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates
{
    public interface IFormTemplateComponent
    {
        int Id { get; }
        string Name { get; }
        int IconId { get; }
        string IconUrl { get; }
        int SortOrder { get; }
        string MechanicSignatureUrl { get; }
        IEnumerable<IFormTemplateCheckpointWithDependencies> Checkpoints { get; }
    }
}
