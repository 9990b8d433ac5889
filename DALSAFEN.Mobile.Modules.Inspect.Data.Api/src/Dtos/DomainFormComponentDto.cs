/*
 * Form-template component read from JSON, with its name, icon, sort order and signature URL. Its
 * checkpoints are read through the converter as DomainFormCheckpointWithDependenciesDto.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.Dtos
{
    internal class DomainFormComponentDto : IFormTemplateComponent
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int IconId { get; set; }
        public string IconUrl { get; set; }

        /// <summary>
        /// Starts as an empty list, so JSON that omits the field gives an empty sequence rather
        /// than null.
        /// </summary>
        [JsonConverter(typeof(ConcreteListConverter<IEnumerable<IFormTemplateCheckpointWithDependencies>, List<DomainFormCheckpointWithDependenciesDto>>))]
        public IEnumerable<IFormTemplateCheckpointWithDependencies> Checkpoints { get; set; } = new List<DomainFormCheckpointWithDependenciesDto>();

        public int SortOrder { get; set; }
        public string MechanicSignatureUrl { get; set; }
    }
}
