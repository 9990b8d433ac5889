/*
 * Declares one asynchronous step that moves to the next checklist item, given a source view model.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface ILoginCheckListService
    {
        Task AdvanceToNextItem(IViewModel source);
    }
}
