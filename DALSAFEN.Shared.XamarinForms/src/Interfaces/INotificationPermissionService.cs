using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.XamarinForms.Interfaces
{
    /// <summary>
    /// The permission to show notifications (asked for on platforms that need it).
    /// </summary>
    public interface INotificationPermissionService
    {
        Task<PermissionStatus> CheckStatusAsync();

        Task<PermissionStatus> RequestAsync();
    }
}
