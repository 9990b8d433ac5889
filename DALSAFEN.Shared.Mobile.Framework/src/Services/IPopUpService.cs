/*
 * Declares dialogs as awaitable calls: a one-button alert, a two-button alert that yields a bool,
 * and a text prompt with a placeholder and a length cap.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface IPopUpService
    {
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);  
        Task<string> DisplayPrompt(string title, string message, string accept, string cancel, string placeholder, int maxLength);
    }
}
