/*
 * Read-only inspection template: identity, compliance flags and the components that hold its
 * checkpoints.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates
{
    public interface IFormTemplate
    {
        IEnumerable<IFormTemplateComponent> Components { get; }
        string Description { get; }
        int Id { get; }
        string Name { get; }
        bool IsComplianceTemplate { get; }
        bool ShouldBlockInspectionsForOngoingIssues { get; }
        /// <summary>
        /// Null when no expected component count is given.
        /// </summary>
        int? ExpectedComponentCount { get; }
    }
}
