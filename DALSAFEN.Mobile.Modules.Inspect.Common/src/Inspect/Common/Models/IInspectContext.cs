/*
 * Holds the working state of one inspection flow: the chosen asset, template, active inspection
 * and DVIR type.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models
{
    public interface IInspectContext
    {
        IAsset SelectedAsset { get; set; }
        IFormTemplate SelectedFormTemplate { get; set; }
        IInspection ActiveInspection { get; set; }
        /// <summary>
        /// Nullable, so null stands for no DVIR type chosen; the enum's own values start at 1.
        /// </summary>
        DvirInspectionType? DvirInspectionType { get; set; }
    }   
}
