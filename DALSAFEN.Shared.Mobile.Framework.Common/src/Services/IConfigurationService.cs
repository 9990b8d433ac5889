/*
 * Returns the install history path for a product and the photo capture path.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
	public interface IConfigurationService
	{
		string GetInstallHistoryPath(string productName);

		string GetPhotoCapturePath();
	}
}
