/*
 * Read-only checkpoint defined by a template, with type id, prompt, order and flags for required,
 * alerting and critical answers.
 */
namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates
{
    public interface IFormTemplateCheckpoint
    {
        long Id { get; }
        int TypeId { get; }
        string Prompt { get; }
        int SortOrder { get; }
        bool IsRequired { get; }
        bool ShouldAlertOnFailure { get; }
        bool IsCritical { get; }
    }
}
