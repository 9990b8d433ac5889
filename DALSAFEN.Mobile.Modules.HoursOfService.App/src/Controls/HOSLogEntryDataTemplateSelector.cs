using System.Linq;
using Xamarin.Forms;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Extensions;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    /// <summary>
    /// Data template selector for log entry list items.
    /// </summary>
    public class HOSLogEntryDataTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// The tempalte to be used when the row is editable.
        /// </summary>
        public DataTemplate EditableRowTemplate { get; set; }

        /// <summary>
        /// The template to be used when the row is read only.
        /// </summary>
        public DataTemplate ReadOnlyRowTemplate { get; set; }

        /// <summary>
        /// The template to be used when the row should only be able to be deleted.
        /// </summary>
        public DataTemplate DeleteOnlyRowTemplate { get; set; }

        #endregion


        /// <summary>
        /// Method for selected the template row based on the log entry.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Editing or deleting needs the container to be an HOSLogEntryListControl with
            // CanEditDelete set and the item to be an IDriverLogEntry; anything else is shown
            // read-only.
            if (container is HOSLogEntryListControl hosLogEntryListControl && hosLogEntryListControl.CanEditDelete &&
                item is IDriverLogEntry entry)
            {
                if (entry.CanEdit(hosLogEntryListControl.IsComplianceEnforced))
                {
                    // An editable entry whose EntryId is already in DeletedEntries falls through
                    // to the read-only row, not to the delete-only check. If the binding context
                    // is not a BaseEditLogsTabViewModel, or DeletedEntries is null, the entry
                    // counts as not deleted and stays editable.
                    if (!(hosLogEntryListControl.BindingContext is BaseEditLogsTabViewModel baseEditLogsTabViewModel) ||
                        baseEditLogsTabViewModel.DeletedEntries?.Any(
                            deleted => deleted.EntryId == entry.EntryId) != true)
                    {
                        return EditableRowTemplate;
                    }
                }
                else if (entry is DriverLogEntryDisplay draftEntryDisplay && draftEntryDisplay.CanDelete)
                {
                    return DeleteOnlyRowTemplate;
                }
            }
            // Read-only is the fallback for every case not matched above.
            return ReadOnlyRowTemplate;
        }

    }
}
