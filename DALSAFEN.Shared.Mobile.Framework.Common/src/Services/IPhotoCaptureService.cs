/*
 * Reports camera availability, starts a photo capture returning a string, and checks permissions.
 */
using System.Threading.Tasks;
namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IPhotoCaptureService
    {
        bool IsCameraAvailable { get; }

        Task<string> StartPhotoCaptureAsync();

        Task<bool> CheckPermissions();
    }
}
