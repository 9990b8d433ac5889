/*
 * Declares a factory that builds a new inspection from a chosen form template and a user, and
 * returns it synchronously.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections
{
    public interface IInspectionFactory
    {
        IInspection CreateNewInspection(IFormTemplate selectedTemplate, IUser user);
    }
}
