/*
 * Adds the last known Locate pairing state to the body of log emails built by the base uploader.
 * The constructor hands the shared dependencies to the base class and keeps only the pairing
 * status service, which this override needs.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
	internal class LogUploader : BaseLogUploader
	{
		private readonly IEnrollmentPairStatusService _enrollmentPairStatusService;

		public LogUploader(ISecurityContextAccessor securityContextAccessor, IAppInfoService appInfoService,
			IEnrollmentPairStatusService enrollmentPairStatusService, ISendLogsConfig sendLogsConfig) : base(
			securityContextAccessor, appInfoService, sendLogsConfig)
		{
			_enrollmentPairStatusService = enrollmentPairStatusService;
		}

		protected override Task<string> CreateEmailBody()
		{
			var lastKnownEnrollmentPairStatus = _enrollmentPairStatusService.GetLastKnownEnrollmentPairStatus();

			// The result is already complete, so it is wrapped with Task.FromResult. A null status
			// prints as UNKNOWN, and the leading HTML line break puts this text on its own row
			// after whatever the base uploader writes.
			return Task.FromResult($"<br/>Last known Locate pair status: {lastKnownEnrollmentPairStatus?.ToString() ?? "UNKNOWN"}");
		}
	}
}
