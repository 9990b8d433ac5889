/*
 * Form template component built from a FormComponent row; the constructor copies the scalar
 * columns and leaves Checkpoints null until a caller assigns the component's checkpoints.
 */
using System.Collections.Generic;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainFormComponent : IFormTemplateComponent
    {
        public int Id { get; private set; }

        public string Name { get; private set; }

        public int IconId { get; set; }

        public string IconUrl { get; private set; }

        public int SortOrder { get; private set; }

        public IEnumerable<IFormTemplateCheckpointWithDependencies> Checkpoints { get; set; }

        public string MechanicSignatureUrl { get; set; }

        public DomainFormComponent(FormComponent dbFormComponent)
        {
            Id = dbFormComponent.Id;
            Name = dbFormComponent.Name;
            IconId = dbFormComponent.IconId;
            IconUrl = dbFormComponent.IconUrl;
            SortOrder = dbFormComponent.SortOrder;
            MechanicSignatureUrl = dbFormComponent.MechanicSignatureUrl;
        }
    }
}
