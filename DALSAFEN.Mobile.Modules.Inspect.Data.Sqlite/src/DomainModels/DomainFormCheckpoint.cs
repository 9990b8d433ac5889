/*
 * Read-only view of a form template checkpoint built from its FormCheckpoint row; every property
 * is copied once in the constructor and cannot be changed from outside afterwards.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainFormCheckpoint : IFormTemplateCheckpoint
    {
        public long Id { get; private set; }

        public int TypeId { get; private set; }

        public string Prompt { get; private set; }

        public int SortOrder { get; private set; }

        public bool IsRequired { get; private set; }

        public bool ShouldAlertOnFailure { get; private set; }

        public bool IsCritical { get; private set; }

        public DomainFormCheckpoint(FormCheckpoint dbFormCheckpoint)
        {
            Id = dbFormCheckpoint.Id;
            TypeId = dbFormCheckpoint.TypeId;
            Prompt = dbFormCheckpoint.Prompt;
            SortOrder = dbFormCheckpoint.SortOrder;
            // IsRequired and ShouldAlertOnFailure are stored as integers and count as true above
            // zero, while IsCritical is already a bool and copied as is.
            IsRequired = dbFormCheckpoint.IsRequired > 0;
            ShouldAlertOnFailure = dbFormCheckpoint.ShouldAlertOnFailure > 0;
            IsCritical = dbFormCheckpoint.IsCritical;
        }
    }
}
