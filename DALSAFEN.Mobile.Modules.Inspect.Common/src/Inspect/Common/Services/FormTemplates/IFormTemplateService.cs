/*
 * Declares async lookups of form templates: every template linked to an asset id, or a single
 * template found by its own id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates
{
    public interface IFormTemplateService
    {
        Task<IEnumerable<IFormTemplate>> GetAllFormTemplatesAsync(int assetId);

        Task<IFormTemplate> GetFormTemplateAsync(int templateId);
    }
}
