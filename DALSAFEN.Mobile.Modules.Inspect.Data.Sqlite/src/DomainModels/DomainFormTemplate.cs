/*
 * Form template built from a FormTemplate row. The constructor copies the name, description and
 * flag columns, while Components is not filled here and stays null until a caller assigns the
 * template's components.
 */
using System.Collections.Generic;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainFormTemplate : IFormTemplate
    {
        public IEnumerable<IFormTemplateComponent> Components { get; set; }

        public string Description { get; private set; }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public bool IsComplianceTemplate { get; set; }

        public bool ShouldBlockInspectionsForOngoingIssues { get; set; }

        public int? ExpectedComponentCount { get; set; }

        public DomainFormTemplate(FormTemplate dbFormTemplate)
        {
            Description = dbFormTemplate.Description;
            Id = dbFormTemplate.Id;
            Name = dbFormTemplate.Name;
            IsComplianceTemplate = dbFormTemplate.IsComplianceTemplate;
            ShouldBlockInspectionsForOngoingIssues = dbFormTemplate.ShouldBlockInspectionsForOngoingIssues;
            // A null count in the row stays null rather than becoming a number.
            ExpectedComponentCount = dbFormTemplate.ExpectedComponentCount;
        }
    }
}
