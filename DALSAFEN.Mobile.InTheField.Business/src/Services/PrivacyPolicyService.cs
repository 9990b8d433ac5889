/*
 * Decides whether the logged-in operator has accepted the privacy policy by combining a server
 * record with a local record kept per operator id. When the online query succeeds, its answer wins
 * and is copied into the local store. Otherwise the local store answers. The policy URL cache and
 * the update event are static, so every instance shares them. A handler added through one instance
 * is raised by all of them.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Models;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
	internal class PrivacyPolicyService : IPrivacyPolicyService
	{
		private readonly IOnlineQueryHandler<GetPrivacyPolicyAcceptanceQuery, IPrivacyPolicyAcceptance> _onlinePrivacyPolicyAcceptanceQuery;
		private readonly IOnlineCommandHandler<AcceptPrivacyPolicyCommand> _onlineAcceptPrivacyPolicyCommand;
		private readonly ILocalQueryHandler<GetAcceptedPrivacyPolicyByOperatorIdQuery, bool> _localGetAcceptedPrivacyPolicyQueryHandler;
		private readonly ILocalCommandHandler<AcceptPrivacyPolicyByOperatorIdCommand> _localAcceptPrivacyPolicyCommand;
		private readonly ISecurityContextAccessor _securityContextAccessor;

		/// <summary>
		/// Filled by a successful online acceptance check or by GetPrivacyPolicyUrl. A successful
		/// check that carries no URL sets it back to null.
		/// </summary>
		private static string _privacyPolicyUrl;

		public event EventHandler<bool> PrivacyPolicyAcceptedUpdated
		{
			add => _privacyPolicyAcceptedUpdated += value;
			remove => _privacyPolicyAcceptedUpdated -= value;
		}
		/// <summary>
		/// The event is static, so subscribers stay referenced until they unsubscribe, even after
		/// the instance they used is gone.
		/// </summary>
		private static event EventHandler<bool> _privacyPolicyAcceptedUpdated;

		public PrivacyPolicyService(
			IOnlineQueryHandler<GetPrivacyPolicyAcceptanceQuery, IPrivacyPolicyAcceptance> onlinePrivacyPolicyAcceptanceQuery,
			IOnlineCommandHandler<AcceptPrivacyPolicyCommand> onlineAcceptPrivacyPolicyCommand,
			ILocalQueryHandler<GetAcceptedPrivacyPolicyByOperatorIdQuery, bool> localGetAcceptedPrivacyPolicyQueryHandler,
			ILocalCommandHandler<AcceptPrivacyPolicyByOperatorIdCommand> localAcceptPrivacyPolicyCommand,
			ISecurityContextAccessor securityContextAccessor)
		{
			_onlinePrivacyPolicyAcceptanceQuery = onlinePrivacyPolicyAcceptanceQuery;
			_onlineAcceptPrivacyPolicyCommand = onlineAcceptPrivacyPolicyCommand;
			_localGetAcceptedPrivacyPolicyQueryHandler = localGetAcceptedPrivacyPolicyQueryHandler;
			_localAcceptPrivacyPolicyCommand = localAcceptPrivacyPolicyCommand;
			_securityContextAccessor = securityContextAccessor;
		}

		// Write to both local (to not engage the user) and online (to update the accepted date) data.
		public async Task AcceptPrivacyPolicy()
		{
			// With no logged-in user the record is written for operator id 0. The local write
			// happens first, so if the online command throws, the local record already says
			// accepted and no event is raised.
			await _localAcceptPrivacyPolicyCommand.HandleAsync(new AcceptPrivacyPolicyByOperatorIdCommand
			{
				OperatorId = _securityContextAccessor?.User?.Id ?? 0,
				Accepted = true
			});

			await _onlineAcceptPrivacyPolicyCommand.HandleAsync(new AcceptPrivacyPolicyCommand());

			_privacyPolicyAcceptedUpdated?.Invoke(this, true);
		}

		public async Task<bool> HasAcceptedPrivacyPolicyLocal()
		{
			// Without a user there is no operator id to look up, so the answer is false without
			// querying the store.
			if (_securityContextAccessor.User == null)
			{
				Log.Verbose($"Security Context user was null when checking privacy policy acceptance locally");
				return false;
			}

			return await _localGetAcceptedPrivacyPolicyQueryHandler.HandleAsync(new GetAcceptedPrivacyPolicyByOperatorIdQuery
			{
				OperatorId = _securityContextAccessor.User.Id
			});
		}
		
		public async Task<bool> HasAcceptedPrivacyPolicy()
		{
			var response = await _onlinePrivacyPolicyAcceptanceQuery.HandleAsync(new GetPrivacyPolicyAcceptanceQuery());
			
			if (response?.IsSuccessful == true && response?.Result != null)
			{
				// Acceptance means the server returned an acceptance date other than the default
				// value, so an empty date reads as not accepted.
				var accepted = response?.Result != null && response.Result.PolicyAcceptedOn != default;
				_privacyPolicyUrl = response?.Result?.PrivacyPolicyURL;

				Log.Info(accepted
					? $"User has accepted privacy policy {_privacyPolicyUrl} on {response.Result.PolicyAcceptedOn}"
					: "User has not accepted privacy policy");

				// Both outcomes are written, so a server that reports the policy as no longer
				// accepted also clears the local record.
				await _localAcceptPrivacyPolicyCommand.HandleAsync(new AcceptPrivacyPolicyByOperatorIdCommand()
				{
					OperatorId = _securityContextAccessor.User.Id,
					Accepted = accepted
				});

				_privacyPolicyAcceptedUpdated?.Invoke(this, accepted);
				
				return accepted;
			}

			// A failed or empty online response falls back to the local record.
			return await HasAcceptedPrivacyPolicyLocal();
		}

		public async Task<string> GetPrivacyPolicyUrl()
		{
			if (string.IsNullOrEmpty(_privacyPolicyUrl))
			{
				// Queried only while nothing is cached, and the response's success flag is not
				// checked. A response without a URL leaves the cache null, so the next call
				// queries the server again.
				var response = await _onlinePrivacyPolicyAcceptanceQuery.HandleAsync(new GetPrivacyPolicyAcceptanceQuery());
				_privacyPolicyUrl = response?.Result?.PrivacyPolicyURL;
			}
			
			return _privacyPolicyUrl;
		}
	}
}
