/*
 * Form-template checkpoint records read from JSON. The base type holds one checkpoint's id, type
 * id, prompt, sort order and required, alert and critical flags. The derived type adds a list of
 * dependency checkpoints and a DependencyResponse string.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.Dtos
{
    internal class DomainFormCheckpointDto : IFormTemplateCheckpoint
    {
        public long Id { get; set; }
        public int TypeId { get; set; }
        public string Prompt { get; set; }
        public int SortOrder { get; set; }
        public bool IsRequired { get; set; }
        public bool ShouldAlertOnFailure { get; set; }
        public bool IsCritical { get; set; }
    }

    internal class DomainFormCheckpointWithDependenciesDto : DomainFormCheckpointDto, IFormTemplateCheckpointWithDependencies
    {
        /// <summary>
        /// Dependencies are read as the base DTO, so any nested dependency lists inside them are
        /// not captured.
        /// </summary>
        [JsonConverter(typeof(ConcreteListConverter<System.Collections.Generic.IEnumerable<IFormTemplateCheckpoint>, System.Collections.Generic.List<DomainFormCheckpointDto>>))]
        public System.Collections.Generic.IEnumerable<IFormTemplateCheckpoint> Dependencies { get; set; }
        public string DependencyResponse { get; set; }
    }
}
