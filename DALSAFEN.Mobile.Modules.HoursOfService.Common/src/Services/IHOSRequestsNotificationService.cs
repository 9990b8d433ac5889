/*
 * Declares a single Init method that takes no arguments and returns nothing.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IHOSRequestsNotificationService
	{
		void Init();
	}
}
