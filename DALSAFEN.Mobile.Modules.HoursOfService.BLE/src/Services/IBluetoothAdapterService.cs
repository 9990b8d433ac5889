using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services
{
    public interface IBluetoothAdapterService
    {
        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        bool IsEnabled { get; }

        /// <summary>
        /// EnableAsync returns whether enabling succeeded; IsEnabled reflects the current adapter
        /// state.
        /// </summary>
        bool IsAutomatic { get; }
        /// <summary>
        /// Enables the adapter.
        /// </summary>
        Task<bool> EnableAsync();

        /// <summary>
        /// Disables the adapter.
        /// </summary>
        Task DisableAsync();
    }
}
