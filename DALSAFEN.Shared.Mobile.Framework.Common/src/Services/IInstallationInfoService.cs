/*
 * Queues installation info to be sent, and starts listening for push token changes and for
 * environment changes.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
	public interface IInstallationInfoService
	{
		Task QueueInstallationInfo(IInstallationInfo info);

		void ListenForPushTokenChanges();

		void ListenForEnvironmentChanges();
	}
}
