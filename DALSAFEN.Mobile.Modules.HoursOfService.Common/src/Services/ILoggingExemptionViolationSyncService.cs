/*
 * Adds one asynchronous UploadAsync that takes no arguments to the history purging members it
 * inherits.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface ILoggingExemptionViolationSyncService : IPurgeHistoryService
	{
		System.Threading.Tasks.Task UploadAsync();
	}
}
