using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// This is basically an interface to let certain services let go of their synchronous
    /// constructor requirements inside a ViewModel and allow other services to provide
    /// functionality that needs to do some more complicated DB, service, etc work to
    /// asynchronously set itself up
    /// </summary>
    public interface IHasAsyncInit
    {
        /// <summary>
        /// Callers must await this before using the service, because its setup is not done in the
        /// constructor.
        /// </summary>
        Task InitAsync();
    }
}
