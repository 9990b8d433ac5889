/*
 * Form template read from JSON, with its id, name, description, compliance and blocking flags, and
 * components read as DomainFormComponentDto.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.Dtos
{
    internal class DomainFormTemplateDto : IFormTemplate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        [JsonConverter(typeof(ConcreteListConverter<IEnumerable<IFormTemplateComponent>, List<DomainFormComponentDto>>))]
        public IEnumerable<IFormTemplateComponent> Components { get; set; }
        public bool IsComplianceTemplate { get; set; }
        public bool ShouldBlockInspectionsForOngoingIssues { get; set; }

        /// <summary>
        /// Bound to the JSON field numberOfComponents. It is nullable, so a missing count stays
        /// null rather than zero.
        /// </summary>
        [JsonProperty("numberOfComponents")]
        public int? ExpectedComponentCount { get; set; }
    }
}
