/*
 * Declares async reads of inspection history: the whole history, a refresh of one inspection, and
 * the inspections that match a given asset and form template.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections
{
    public interface IInspectionHistoryService
    {
        Task<IEnumerable<IInspection>> GetInspectionHistoryAsync();

        /// <summary>
        /// Takes an existing inspection and returns an IInspection; downloadImages is false unless
        /// the caller passes true.
        /// </summary>
        Task<IInspection> RefreshInpectionAsync(IInspection inspection, bool downloadImages = false);

        Task<IEnumerable<IInspection>> GetInspectionsForAssetAndTemplate(IAsset asset, IFormTemplate formTemplate);
    }
}
