using DALSAFEN.Shared.XamarinForms.Models;

namespace DALSAFEN.Shared.XamarinForms.Interfaces
{
    /// <summary>
    /// Shows and hides notifications raised by the app itself (no push).
    /// </summary>
    public interface ILocalNotificationService
    {
        ILocalNotification ShowNotification(string title, string body);

        void HideNotification(ILocalNotification notification);
    }
}
