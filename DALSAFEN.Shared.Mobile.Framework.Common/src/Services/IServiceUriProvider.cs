/*
 * Gives the base server strings for the auth, API, location API and image services.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IServiceUriProvider
    {
        string AuthServer { get; }
        string ApiServer { get; }
        string LocationApiServer { get; }

        string ImageServer { get; }
    }
}
