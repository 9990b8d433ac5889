/*
 * Reports this installation's details to an online service and keeps a local copy, but only when
 * something relevant has changed. QueueInstallationInfo loads the stored record for the product
 * and compares version, OS version, push token and target environment. On any difference it sends
 * an updated copy online and saves it locally once that succeeds. A static semaphore shared by
 * every instance serialises these runs, and the token and environment listeners rerun the same
 * check with fresh data from the app info service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
	class InstallationInfoService : IInstallationInfoService
	{
		/// <summary>
		/// Shared across all instances with a count of one, and waits on it give up after
		/// _queueTimeout.
		/// </summary>
		static SemaphoreSlim _installDataIsQueueing = new SemaphoreSlim(1,1);
		static readonly TimeSpan _queueTimeout = TimeSpan.FromMinutes(1);

		readonly ILocalQueryHandler<IInstallationInfoQuery, IInstallationInfo> _localQueryHandler;
		readonly ILocalCommandHandler<ISaveInstallationInformationCommand> _localSaveInstallationInfo;
		readonly IOnlineCommandHandler<ISaveInstallationInformationCommand> _onlineSaveInstallationInfo;
		readonly IAppInfoService _appInfoService;
		readonly ITokenAccessor _tokenAccessor;
		readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
		bool _listeningForTokenChanges;

		public InstallationInfoService(ILocalQueryHandler<IInstallationInfoQuery, IInstallationInfo> localQueryHandler,
			ILocalCommandHandler<ISaveInstallationInformationCommand> localSaveInstallationInfo,
			IOnlineCommandHandler<ISaveInstallationInformationCommand> onlineSaveInstallationInfo,
			IAppInfoService appInfoService,
			ITokenAccessor tokenAccessor,
			IDalsafenEnvironmentManager dalsafenEnvironmentManager)
		{
			_localQueryHandler = localQueryHandler;
			_localSaveInstallationInfo = localSaveInstallationInfo;
			_onlineSaveInstallationInfo = onlineSaveInstallationInfo;
			_appInfoService = appInfoService;
			_tokenAccessor = tokenAccessor;
			_dalsafenEnvironmentManager = dalsafenEnvironmentManager;
		}

		public async Task QueueInstallationInfo(IInstallationInfo info)
		{
			// WaitAsync returns false after one minute without the semaphore, and the method then
			// carries on without holding it.
			var enteredSemaphore = await _installDataIsQueueing.WaitAsync(_queueTimeout);
			try
			{
				// The stored record is looked up by product name; null means nothing was saved yet
				// and forces a send.
				var savedResult = await _localQueryHandler.HandleAsync(new InstallationQuery(info?.ProductName));
				string token = await _tokenAccessor.GetPushMessageToken();

				// The token is checked against the accessor's current value rather than info's
				// own, so a new push token alone triggers a send.
				if (savedResult == null ||
					savedResult.ApplicationVersion != info.ApplicationVersion ||
					savedResult.DeviceOsVersion != info.DeviceOsVersion ||
					savedResult.PushMessagingToken != token ||
					savedResult.TargetEnvironment != info.TargetEnvironment)
				{

					// A settable copy lets the device ID and token be filled in without touching
					// the caller's object.
					DomainInstallationInfo updatedInfo = new DomainInstallationInfo(info);
					updatedInfo.DeviceId = await info.GetDeviceIdAsync();
					// A null or empty token keeps whatever token the copied info carried.
					if (!String.IsNullOrEmpty(token))
					{
						updatedInfo.PushMessagingToken = token;
					}

					Log.Info($"Installed version {info.ApplicationVersion} on {info.InstallationDate}");

					// The local record is written only after the online save reports success, so a
					// failed upload leaves the old record and the next call tries again.
					var onlineSaveResult = await _onlineSaveInstallationInfo.HandleAsync(new SaveCommand(updatedInfo));
					if (onlineSaveResult.IsSuccessful)
					{
						//update the local database after successful update
						await _localSaveInstallationInfo.HandleAsync(new SaveCommand(updatedInfo));
					}
				}
			}
			finally
			{
				// Releases only if the wait succeeded, so a timed-out caller cannot raise the count
				// above one. An exception above still runs this release.
				if (enteredSemaphore)
				{
					try
					{
						_installDataIsQueueing.Release();
					}
					catch (Exception err)
					{
						Log.Error(err);
					}
				}
			}
		}

		public void ListenForPushTokenChanges()
		{
			// Keeps a second handler from being attached to TokenUpdated.
			if (_listeningForTokenChanges)
				return;

			_listeningForTokenChanges = true;

			// Captured by the handler so that repeated events carrying the same token are ignored;
			// it starts as null, so a first event with a null token is ignored too.
			string lastReportedToken = null;
			_tokenAccessor.TokenUpdated += async (newToken) =>
			{
				if (newToken != lastReportedToken)
				{
					lastReportedToken = newToken;
					var currentInfo = await _appInfoService.GetInstallationInfo();
					await QueueInstallationInfo(currentInfo);
				}
			};
		}

		public void ListenForEnvironmentChanges()
		{
			// Every environment change rebuilds the installation info and reruns the comparison,
			// which then sees the new TargetEnvironment.
			_dalsafenEnvironmentManager.EnvironmentChanged += async (environment) =>
			{
				var currentInfo = await _appInfoService.GetInstallationInfo();
				await QueueInstallationInfo(currentInfo);
			};
		}

		class InstallationQuery : IInstallationInfoQuery
		{
			public string ProductName { get; }

			public InstallationQuery(string name)
			{
				ProductName = name;
			}
		}

		class SaveCommand : ISaveInstallationInformationCommand
		{
			public IInstallationInfo Info { get; }

			public SaveCommand(IInstallationInfo data)
			{
				Info = data;
			}
		}

		/// <summary>
		/// A settable copy of an IInstallationInfo whose constructor leaves DeviceId unset, so it
		/// must be assigned afterwards, as QueueInstallationInfo does.
		/// </summary>
		class DomainInstallationInfo : IInstallationInfo
		{
			public string ProductName { get; set; }
			public string AppCenterId { get; set; }
			public string AnalyticId { get; set; }
			public string DeviceId { get; set; }
			public string DeviceManufacturer { get; set; }
			public string DeviceModel { get; set; }
			public string DevicePlatform { get; set; }
			public string DeviceOsVersion { get; set; }
			public string ApplicationVersion { get; set; }
			public DateTimeOffset? InstallationDate { get; set; }
			public string PushMessagingToken { get; set; }
			public DalsafenEnvironment TargetEnvironment { get; set; }

			public DomainInstallationInfo(IInstallationInfo info)
			{
				ProductName = info.ProductName;
				AppCenterId = info.AppCenterId;
				AnalyticId = info.AnalyticId;
				ApplicationVersion = info.ApplicationVersion;
				DeviceManufacturer = info.DeviceManufacturer;
				DeviceModel = info.DeviceModel;
				DevicePlatform = info.DevicePlatform;
				DeviceOsVersion = info.DeviceOsVersion;
				InstallationDate = info.InstallationDate;
				PushMessagingToken = info.PushMessagingToken;
				TargetEnvironment = info.TargetEnvironment;
			}

			public Task<string> GetDeviceIdAsync()
			{
				return Task.FromResult(DeviceId);
			}
		}
	}
}
