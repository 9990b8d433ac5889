/*
 * Runs operator PIN login, email login and logout, and keeps the state that must outlive a
 * session. The login type goes to application properties, and a copy of the PIN login request goes
 * to secure storage. That stored copy lets the refresh-token delegate replay the begin-session
 * query later without asking the operator again. A successful PIN login saves both values,
 * installs the delegate, starts the session and raises OnLogin. Logout runs the blocking checks,
 * then the email logout if needed. It then clears the stored state, ends the local session, raises
 * OnLogout, runs the after-logout tasks and finally ends the server session.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using Xamarin.Forms;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
	internal class LoginService : ILoginService
	{
		private readonly ICommandQueryRunner _runner;
		private readonly ISecurityContextAccessor _securityContextAccessor;
		private readonly IApplicationPropertiesManager<LoginType?> _loginPropertiesManager;
		private readonly ISecureStorage _secureStorage;
		/// <summary>
		/// Subscribers are held through weak references, so subscribing to OnLogin or OnLogout does
		/// not keep a subscriber alive after everything else has released it.
		/// </summary>
		private readonly WeakEventManager _onLoginEventManager = new WeakEventManager();
		private readonly WeakEventManager _onLogoutEventManager = new WeakEventManager();
		private readonly IEmailLoginService _emailLoginService;
		private readonly IAppInfoService _appInfoService;
		private readonly IServiceUriProvider _serviceUriProvider;
		/// <summary>
		/// Consulted one by one during a non-forced logout, and the first one that refuses stops
		/// the loop.
		/// </summary>
		private readonly IEnumerable<IBlockLogoutWhenService> _logoutChecks;
		/// <summary>
		/// Run after local logout and OnLogout, but before the end-session command is sent to the
		/// server.
		/// </summary>
		private readonly IEnumerable<IAfterLogoutBeforeSessionEnd> _logoutTasks;

		private const string LOGIN_TYPE_KEY = "DALSAFEN.Mobile.InTheField.Business.Services.LoginService.LoginType.Key";
		private const string PIN_LOGIN_REQUEST_KEY = "DALSAFEN.Mobile.InTheField.Business.Services.LoginService.PinLoginRequest.Key";

		public event EventHandler OnLogin
		{
			add => _onLoginEventManager?.AddEventHandler(value);
			remove => _onLoginEventManager?.RemoveEventHandler(value);
		}

		/// <summary>
		/// Collection of events for when logout occurs
		/// </summary>
		public event EventHandler OnLogout
		{
			add => _onLogoutEventManager?.AddEventHandler(value);
			remove => _onLogoutEventManager?.RemoveEventHandler(value);
		}

		public LoginService(ISecurityContextAccessor securityContextAccessor, ICommandQueryRunner runner,
			IApplicationPropertiesManager<LoginType?> loginPropertiesManager,
			ISecureStorage secureStorage, IEmailLoginService emailLoginService,
			IAppInfoService appInfoService, IServiceUriProvider serviceUriProvider,
			IEnumerable<IBlockLogoutWhenService> logoutChecks, IEnumerable<IAfterLogoutBeforeSessionEnd> logoutTasks)
		{
			_securityContextAccessor = securityContextAccessor;
			_loginPropertiesManager = loginPropertiesManager;
			_emailLoginService = emailLoginService;
			_secureStorage = secureStorage;
			_runner = runner;
			_appInfoService = appInfoService;
			_serviceUriProvider = serviceUriProvider;
			_logoutChecks = logoutChecks;
			_logoutTasks = logoutTasks;
		}

		/// <summary>
		/// The lookup tries the online handler first and then the local one. A null group becomes
		/// an error result rather than an exception.
		/// </summary>
		public async Task<IResult> TryLookupMobileGroupAsync(IMobileGroupLookupRequest request)
		{
			var mobileGroup = await _runner.HandleOnlineThenLocalQuery<IGetMobileGroupByPinQuery, DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups.IMobileGroup>(new MobileGroupQuery(request));

			if (mobileGroup is null)
			{
				return Result.Error("Company was not found");
			}

			return Result.Success(mobileGroup);
		}

		/// <summary>
		/// A failed attempt is returned unchanged, with nothing saved, no session started and no
		/// event raised.
		/// </summary>
		public async Task<IUserLoginAttempt> TryLoginAsync(ILoginServiceRequest request)
		{
			var loginAttempt = await _runner
				.HandleOnlineThenLocalQuery<IBeginSessionQuery, IUserLoginAttempt>(new UserQuery(request));

			if (loginAttempt.IsLoginSuccessful)
			{
				await SaveLoginType(LoginType.OperatorPin);
				// This persisted request is what RefreshTokenWithPin replays whenever the security
				// context asks for a new token.
				await SavePersistentPinLoginRequest(request);
				_securityContextAccessor.SetRefreshTokenDelegate(RefreshTokenWithPin);
				_securityContextAccessor.StartSession(loginAttempt.User);
				_onLoginEventManager?.HandleEvent(this, EventArgs.Empty, nameof(OnLogin));
			}

			return loginAttempt;
		}

		public async Task<bool> LogoutAsync(bool forceLogout = false)
		{
			if (!forceLogout)
			{
				bool allowLogout = true;
				// If the check collection is null, the comparison with a null Count() is false, so
				// the loop does not run and logout is allowed. Count() and ElementAt re-walk the
				// collection on every pass.
				for (int i = 0; allowLogout && i < _logoutChecks?.Count(); i++)
				{
					allowLogout = await _logoutChecks.ElementAt(i).AllowLogoutAsync();
				}

				if (!allowLogout)
				{
					return false;
				}
			}

			var loginType = GetLoginType();
			// An email logout that fails returns false before any local state is cleared, so the
			// user stays logged in. A PIN login type, or none at all, skips this step.
			if (loginType == LoginType.Email)
			{
				var result = await _emailLoginService.LogoutAsync();
				if (!result)
				{
					return false;
				}
			}

			await ClearLoginType();
			ClearPersistentPinLoginRequest();

			_securityContextAccessor.Logout();
			_securityContextAccessor.MobileGroup = null;
			_onLogoutEventManager?.HandleEvent(this, EventArgs.Empty, nameof(OnLogout));

			// Let other services run their logic before changing our authentication state
			foreach (var task in _logoutTasks ?? Enumerable.Empty<IAfterLogoutBeforeSessionEnd>())
			{
				await task.OnLogoutAsync();
			}

			// The method returns true after this command whether or not the server accepts it,
			// because local logout has already happened.
			await _runner.HandleOnlineCommand(new EndSessionCommand());

			return true;
		}

		public async Task<EmailLoginResponse> EmailLoginAsync()
		{
			var response = await _emailLoginService.LoginAsync();

			// Only Success changes state. Clearing the persisted PIN request means a later token
			// refresh by PIN finds nothing to replay. Every other response is passed back
			// untouched.
			switch (response)
			{
				case EmailLoginResponse.Success:
					await SaveLoginType(LoginType.Email);
					ClearPersistentPinLoginRequest();
					_onLoginEventManager?.HandleEvent(this, EventArgs.Empty, nameof(OnLogin));
					break;
			}

			return response;
		}

		/// <summary>
		/// Checks a PIN without side effects: no login type, stored request, session or event is
		/// touched. The caller receives the raw attempt, and endSession is forwarded as
		/// ShouldEndCurrentSession.
		/// </summary>
		public async Task<IUserLoginAttempt> ValidatePinLogin(int mobileGroupId, string operatorPin, bool endSession = false)
		{
			var deviceInformation = await _appInfoService.GetInstallationInfo();
			// If the installation info is null, the device id is left null.
			var deviceId = deviceInformation is null ? null : await deviceInformation.GetDeviceIdAsync();

			return await _runner.HandleOnlineThenLocalQuery<IBeginSessionQuery, IUserLoginAttempt>(new UserQuery()
			{
				DeviceId = deviceId,
				OperatorPin = operatorPin,
				MobileGroupId = mobileGroupId,
				ShouldEndCurrentSession = endSession
			});
		}

		public LoginType? GetLoginType()
		{
			// Returns null when no login type has been stored, for example after ClearLoginType.
			return _loginPropertiesManager.Load(LOGIN_TYPE_KEY);
		}

		private Task SaveLoginType(LoginType loginType)
		{
			return _loginPropertiesManager.SaveAsync(LOGIN_TYPE_KEY, loginType);
		}

		/// <summary>
		/// The properties manager ignores a null value, so the stored entry is removed here instead.
		/// </summary>
		private async Task ClearLoginType()
		{
			// A failure is logged and swallowed, so LogoutAsync still goes on to end the session.
			try
			{
				Application.Current.Properties.Remove(LOGIN_TYPE_KEY);
				await Application.Current.SavePropertiesAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to clear app property " + LOGIN_TYPE_KEY);
			}
		}

		private async Task RefreshTokenWithPin()
		{
			var request = await GetPersistentPinLoginRequest();
			if (request is null)
			{
				Log.Info($"Tried to refresh token via pin but there was no pin persisted");
				return;
			}

			// Unlike the login path, this uses the online handler only. On failure just an error
			// is logged and the current session is left as it is.
			var response = await _runner.HandleOnlineQuery<IBeginSessionQuery, IUserLoginAttempt>(request);
			var loginResponse = response.Result;

			if (response.IsSuccessful && loginResponse?.User is not null)
			{
				_securityContextAccessor.StartSession(loginResponse.User);
				Log.Info($"Successfully refresh token via pin");
			}
			else
			{
				Log.Error($"Failed to refresh token via pin");
			}
		}

		private Task SavePersistentPinLoginRequest(ILoginServiceRequest request)
		{
			// Serialized as a UserQuery, so the stored JSON holds the group id, PIN, device id and
			// the end-session flag. All of these are replayed on refresh.
			return _secureStorage.SetAsync(PIN_LOGIN_REQUEST_KEY, JsonConvert.SerializeObject(new UserQuery(request)));
		}

		private void ClearPersistentPinLoginRequest()
		{
			_secureStorage.Remove(PIN_LOGIN_REQUEST_KEY);
		}

		private async Task<UserQuery> GetPersistentPinLoginRequest()
		{
			try
			{
				var json = await _secureStorage.GetAsync(PIN_LOGIN_REQUEST_KEY);
				// A missing or empty entry gives null. If reading or parsing throws, the entry is
				// deleted so that later refreshes do not fail on it again.
				return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UserQuery>(json);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error retrieving persisted pin login request");
				_secureStorage.Remove(PIN_LOGIN_REQUEST_KEY);
				return null;
			}
		}

		public IUser GetUserFromOperatorToken(string jwt)
		{
			var jwtHandler = new JwtSecurityTokenHandler();
			var securityToken = jwtHandler.ReadToken(jwt) as JwtSecurityToken;
			// Each claim is looked up by type, and a missing claim leaves its value null. A
			// missing id becomes 0 through Convert.ToInt32.
			var id = securityToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.vtsn.com/opid"))?.Value;
			var name = securityToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.vtsn.com/dspnm"))?.Value;
			var imagePath = securityToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.vtsn.com/diurl"))?.Value;
			var mobileGroupScopes = securityToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.vtsn.com/mgscopes"))?.Value;

			return new LoginUser
			{
				Id = Convert.ToInt32(id),
				Name = name,
				ImageUrl = string.IsNullOrWhiteSpace(imagePath) ? null : _serviceUriProvider.ImageServer + imagePath,
				MobileGroupScopes = mobileGroupScopes?.Split(' ')
			};
		}

		/// <summary>
		/// Serves as the begin-session query and as the JSON shape of the persisted PIN request.
		/// The parameterless constructor lets the deserializer and ValidatePinLogin's object
		/// initializer build it.
		/// </summary>
		private class UserQuery : IBeginSessionQuery
		{
			public UserQuery()
			{
			}

			public UserQuery(ILoginServiceRequest request)
			{
				MobileGroupId = request.MobileGroupId;
				OperatorPin = request.OperatorPIN;
				DeviceId = request.DeviceId;
				ShouldEndCurrentSession = request.ShouldEndCurrentSession;
			}

			public int MobileGroupId { get; set; }

			public string OperatorPin { get; set; }

			public string DeviceId { get; set; }

			public bool ShouldEndCurrentSession { get; set; }
		}

		/// <summary>
		/// Carries only the company PIN to the group lookup handlers.
		/// </summary>
		private class MobileGroupQuery : IGetMobileGroupByPinQuery
		{
			public MobileGroupQuery(IMobileGroupLookupRequest request)
			{
				CompanyPIN = request.CompanyPIN;
			}

			public string CompanyPIN { get; }
		}
	}
}
