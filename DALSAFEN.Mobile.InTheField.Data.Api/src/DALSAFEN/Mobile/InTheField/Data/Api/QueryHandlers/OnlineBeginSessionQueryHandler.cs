/*
 * Starts an operator's field session by posting PIN, group, device and installation details as
 * JSON to the auth server's begin-session endpoint. Both query interfaces share
 * HandleLoginAttemptAsync, which yields a detailed login attempt; the IUser overload then reduces
 * it to Unauthorized, Success or Failed. On success the response body is decoded into a user by
 * the security context accessor. Once the request is attempted, a RestApiCall holding byte counts,
 * end time and status is saved to the data-usage service. Unexpected statuses leave a Raygun
 * breadcrumb, and exceptions are logged; both end as Failed.
 */
using Newtonsoft.Json;
using Raygun4Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Api.QueryHandlers
{
    internal class OnlineBeginSessionQueryHandler
        : IOnlineQueryHandler<IBeginSessionQuery, IUser>,
          IOnlineQueryHandler<IBeginSessionQuery, IUserLoginAttempt>
    {
        /// <summary>
        /// Together with a 401 status, this body marks the active-session case below. It is
        /// compared by exact string equality, so any difference in wording or whitespace falls
        /// through to Failed.
        /// </summary>
        internal const string ACTIVE_SESSION_MESSAGE = "[\"Operator has active session\"]";

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IServiceUriProvider _uriProvider;
        private readonly IDataUsageService _dataUsageService;
        private readonly IAppInfoService _appInfoService;

        public OnlineBeginSessionQueryHandler(
            ISecurityContextAccessor securityContextAccessor,
            IServiceUriProvider uriProvider,
            IDataUsageService dataUsageService,
            IAppInfoService appInfoService)
        {
            _securityContextAccessor = securityContextAccessor;
            _uriProvider = uriProvider;
            _dataUsageService = dataUsageService;
            _appInfoService = appInfoService;
        }

        /// <summary>
        /// Example: a 401 carrying the active-session body, sent when ShouldEndCurrentSession is
        /// false, yields a successful attempt with IsUnauthorized set, which becomes Unauthorized
        /// here. Success also needs IsLoginSuccessful and a non-null User; anything else, including
        /// an offline or failed attempt, becomes Failed.
        /// </summary>
        public async Task<IOnlineResult<IUser>> HandleAsync(IBeginSessionQuery query)
        {
            var loginAttempt = await HandleLoginAttemptAsync(query);

            if (loginAttempt?.Result?.IsUnauthorized == true)
            {
                return OnlineResult<IUser>.Unauthorized;
            }

            if (loginAttempt != null
             && loginAttempt.IsSuccessful
             && loginAttempt?.Result.IsLoginSuccessful == true
             && (loginAttempt?.Result.User) != null)
            {
                return OnlineResult<IUser>.Success(loginAttempt.Result.User);
            }

            return OnlineResult<IUser>.Failed;
        }

        /// <summary>
        /// Explicit implementation for callers that need the full attempt, including the
        /// IsUnauthorized flag, rather than only the user.
        /// </summary>
        Task<IOnlineResult<IUserLoginAttempt>> IOnlineQueryHandler<IBeginSessionQuery, IUserLoginAttempt>.HandleAsync(IBeginSessionQuery query)
            => HandleLoginAttemptAsync(query);

        private async Task<IOnlineResult<IUserLoginAttempt>> HandleLoginAttemptAsync(IBeginSessionQuery query)
        {
            // A plain HttpClient is created for each call; the factory's authorized client that
            // the other handlers use is not involved here.
            var httpClient = new HttpClient();

            var uri = new Uri($"{_uriProvider.AuthServer}/in-the-field/begin-session");


            // Installation info may be null, in which case each of its fields is serialized as
            // null instead of throwing.
            var installationInfo = await _appInfoService.GetInstallationInfo();
            var body = new StringContent(JsonConvert.SerializeObject(new
            {
                pin = query.OperatorPin,
                mobileGroupId = query.MobileGroupId,
                deviceId = query.DeviceId,
                shouldEndPreviousSession = query.ShouldEndCurrentSession,
                appCenterId = installationInfo?.AppCenterId,
                analyticId = installationInfo?.AnalyticId,
                applicationVersion = installationInfo?.ApplicationVersion,
                deviceManufacturer = installationInfo?.DeviceManufacturer,
                deviceModel = installationInfo?.DeviceModel,
                deviceOsVersion = installationInfo?.DeviceOsVersion,
                devicePlatform = installationInfo?.DevicePlatform,
                installationDate = installationInfo?.InstallationDate,
                productName = installationInfo?.ProductName,

            }), Encoding.UTF8, "application/json");


            // Tracks this request so that its byte counts, end time and status can be saved in the
            // finally block.
            var call = new RestApiCall(new HttpRequestMessage(HttpMethod.Post, uri.ToString()), "OnlineBeginSessionQueryHandler.HandleAsync");
            // Bytes sent is the length of the UTF-8 JSON body, read before the post is made.
            call.BytesSent += (await body?.ReadAsByteArrayAsync())?.Length ?? 0;
            try
            {
                var response = await httpClient.PostAsync(uri, body);

                call.EndTime = DateTimeOffset.Now;
                call.ResponseCode = response?.StatusCode;
                // The response body is read twice, once as bytes for the usage record and once as
                // a string below. HttpClient buffers response content by default, so both reads
                // see the same data.
                call.BytesReceived = (await response?.Content?.ReadAsByteArrayAsync())?.Length ?? 0;

                Log.Debug($"StatusCode=[{response?.StatusCode}] from uri=[{uri?.AbsoluteUri}]");
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // The whole success body is taken as the raw token; it is not parsed as JSON
                    // first.
                    var token = responseContent;

                    var user = _securityContextAccessor.GetUserFromToken(token);

                    return OnlineResult<IUserLoginAttempt>.Success(
                        new UserLoginAttempt
                        {
                            User = user
                        });
                }
                else if (
                    response.StatusCode == HttpStatusCode.Unauthorized &&
                    responseContent == ACTIVE_SESSION_MESSAGE &&
                    !query.ShouldEndCurrentSession)
                {
                    // The active-session reply is returned this way only when the query did not
                    // ask to end the previous session. If the query did ask and the server still
                    // sends this reply, it falls through to the breadcrumb and ends as Failed.
                    return OnlineResult<IUserLoginAttempt>.Success(
                        new UserLoginAttempt
                        {
                            IsUnauthorized = true
                        });
                }
                // Every other non-success status reaches this point. It records a breadcrumb with
                // the status and group id, then returns Failed once the finally block has run. A
                // failure to record the breadcrumb is only logged, so the result stays Failed.
                try
                {
                    var breadcrumb = new RaygunBreadcrumb
                    {
                        Message = "FieldLogin",
                        Level = RaygunBreadcrumbLevel.Error,
                        Category = "OnlineBeginSessionQueryHandler",
                        CustomData = new Dictionary<string, object>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "MobileGroupId", query.MobileGroupId.ToString() }
                        }
                    };
                    RaygunClient.Current?.RecordBreadcrumb(breadcrumb);
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the post, the reads or the token decoding end up here. They are
                // reported as Failed, not Offline.
                Log.Error(ex, "Failed to get user by PIN");
                return OnlineResult<IUserLoginAttempt>.Failed;
            }
            finally
            {
                // Runs on every exit from the try, including both success returns, so the usage
                // record is saved for failed calls too.
                await _dataUsageService.SaveRestApiCall(call);
            }
            return OnlineResult<IUserLoginAttempt>.Failed;
        }
    }
}
