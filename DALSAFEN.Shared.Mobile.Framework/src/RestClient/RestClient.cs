/*
 * Wraps a shared HttpClient with connectivity checks, result shaping and call logging. JSON
 * requests go through SendRequestAsync into the private SendAsync, which returns Offline before
 * sending anything when the device lacks internet. Otherwise SendAsync maps the response to a
 * success or failure result, which the typed overload then converts. PNG uploads take a separate
 * path through PostNewItemAsBytesWithResultAsync. Both paths log failures as Raygun breadcrumbs,
 * may end the session on a 401 while one is active, and pass a RestApiCall record to the static
 * CompletedCall hook after each sent request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Raygun4Xamarin.Forms;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.RestClient
{
    /// <summary>
    /// Basic rest client wrapper
    /// </summary>
    public class RestClient : IRestClient
    {
        /// <summary>
        /// PostNewItemAsBytesAsync returns this for every outcome except success, including
        /// offline, an error status, a timeout and an exception.
        /// </summary>
        public const int UploadFailure = -1;

        /// <summary>
        /// Used only in log text; the actual checks compare against HttpStatusCode.Unauthorized,
        /// which is the same 401.
        /// </summary>
        private const int EndSessionHttpStatusCode = 401;

        /// <summary>
        /// Supplied by the factory and possibly shared with other RestClient instances; this class
        /// never disposes it.
        /// </summary>
        private HttpClient _httpClient;
        private readonly string _caller;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        /// <summary>
        /// Static, so a single subscriber receives calls from every RestClient instance. While it
        /// is null, SendAsync skips reading request and response bodies just to count bytes.
        /// </summary>
        public static Action<RestApiCall> CompletedCall;

        public RestClient(HttpClient httpClient, string caller, ISecurityContextAccessor securityContextAccessor)
        {
            _httpClient = httpClient;
            _caller = caller;
            _securityContextAccessor = securityContextAccessor;
        }

        /// <summary>
        /// Sends a new photo via a post request
        /// </summary>
        /// <param name="uri">the uri to send the photo too</param>
        /// <param name="request">the photo as bytes</param>
        /// <returns></returns>
        public async Task<int> PostNewItemAsBytesAsync(Uri uri, byte[] request)
        {
            // Worked example: a 2xx reply gives Success(1, code), so this returns 1. An offline
            // device, a 500, a timeout or an exception each give a non-successful result, so it
            // returns -1.
            var result = await PostNewItemAsBytesWithResultAsync(uri, request);
            if (result?.IsSuccessful == true)
            {
                return result.Result;
            }

            return UploadFailure;
        }

        /// <summary>
        /// Sends a post request with the bytes as a png image
        /// </summary>
        /// <param name="uri">the uri to send the request to</param>
        /// <param name="request">the request as bytes</param>
        /// <returns></returns>
        public async Task<IRestResult<int>> PostNewItemAsBytesWithResultAsync(Uri uri, byte[] request)
        {
            // This runs before any content is built, so an offline upload is neither sent nor
            // reported through CompletedCall.
            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                Log.Info("No internet access. Cannot POST bytes.");
                return RestResult<int>.Offline;
            }

            HttpContent content = new ByteArrayContent(request);
            // The body is always labelled image/png, whatever the bytes contain.
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("image/png");

            var call = new RestApiCall()
            {
                URL = uri.ToString(),
                HttpMethod = "POST",
                Caller = _caller,
                BytesSent = request.Length + (content.Headers.ContentLength ?? 0L),
                StartTime = DateTimeOffset.Now
            };

            try
            {
                var response = await _httpClient.PostAsync(uri, content);
                call.EndTime = DateTimeOffset.Now;
                call.ResponseCode = response.StatusCode;
                // The whole body is read to count received bytes; on this path that happens
                // whether or not a CompletedCall subscriber exists.
                call.BytesReceived = (await response.Content.ReadAsByteArrayAsync()).Length;

                if (!response.IsSuccessStatusCode)
                {
                    Log.Info($"statuscode=[{response.StatusCode}] from uri=[{uri}]");
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        if (!string.IsNullOrWhiteSpace(responseBody))
                        {
                            Log.Info($"responseBody=[{responseBody}]");
                        }
                    }

                    // Breadcrumb failures are caught and logged verbosely, so reporting to Raygun
                    // never replaces the HTTP result.
                    try
                    {
                        RaygunClient.Current?.RecordBreadcrumb(new RaygunBreadcrumb()
                        {
                            Message = "RestClientUnsucessful",
                            Level = RaygunBreadcrumbLevel.Error,
                            Category = "RestClient",
                            CustomData = new Dictionary<string, object>() { { "RestRequest", $"[{response.StatusCode}][POST][{uri}]" } }
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Verbose(e.ToString());
                    }

                    // Unlike SendAsync, this path ends an active session on a 401 without first
                    // checking whether a token was held.
                    if (response.StatusCode == HttpStatusCode.Unauthorized &&
                        _securityContextAccessor.IsActiveSession())
                    {
                        Log.Info($"{nameof(EndSessionHttpStatusCode)}=[{EndSessionHttpStatusCode}] from uri=[{uri}]");
                        _securityContextAccessor.MarkSessionEnded();
                    }

                    return RestResult<int>.Failed(response.StatusCode);
                }

                // The value 1 is a fixed success marker and is not parsed from the response body.
                return RestResult<int>.Success(1, response.StatusCode);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"TIMEOUT from uri=[{uri}]");
            }
            catch (Exception e)
            {
                try
                {
                    RaygunClient.Current?.RecordBreadcrumb(new RaygunBreadcrumb()
                    {
                        Message = "RestClientUnsucessful",
                        Level = RaygunBreadcrumbLevel.Error,
                        Category = "RestClient",
                        CustomData = new Dictionary<string, object>() { { "RestException", $"[{e.GetType().Name}][{e.Message}][POST][{uri}]" } }
                    });
                }
                catch (Exception bce)
                {
                    Log.Verbose(bce.ToString());
                }

                Log.Info($"EXCEPTION from uri=[{uri}][{e}]");
            }
            finally
            {
                // Runs on every path once the try is entered, so successful, rejected and failed
                // uploads are all reported.
                Record(call);
            }

            // Reached only after a timeout or exception; the status is null because no response
            // arrived.
            return RestResult<int>.Failed(null);
        }

        /// <inheritdoc/>
        public Task<IRestResult> SendRequestAsync(IRestRequest request)
        {
            // The untyped variant ignores the response body and keeps only the status code.
            return SendAsync(request, (responseJson, code) => RestResult.Success(code));
        }

        /// <inheritdoc/>
        public async Task<IRestResult<T>> SendRequestAsync<T>(IRestRequest request)
        {
            var result = await SendAsync(request,
                (responseJson, code) =>
                {
                    // When T is string, the raw body is returned without JSON parsing. Because T
                    // is string here, the RestResult<string> still casts to IRestResult<T> below.
                    if(typeof(T) == typeof(string))
                    {
                        return RestResult<string>.Success(responseJson, code);
                    }
                    IRestResult typedResult = RestResult<T>.Success(JsonConvert.DeserializeObject<T>(responseJson), code);
                    return typedResult ?? RestResult.Failed(code);
                }
            );
            // SendAsync returns a plain IRestResult for offline and failure cases, so the cast
            // yields null and the block below rebuilds an equivalent typed result. For example, a
            // 404 becomes RestResult<T>.Failed(NotFound).
            var actual = result as IRestResult<T>;
            if (actual == null &&
                result is IRestResult basic)
            {
                if (basic.IsOffine)
                {
                    actual = RestResult<T>.Offline;
                }
                else if (basic.IsSuccessful)
                {
                    // Covers an untyped success, giving the default of T, such as null for
                    // reference types or 0 for int.
                    actual = RestResult<T>.Success(default, basic.HttpStatusCode);
                }
                else
                {
                    actual = RestResult<T>.Failed(basic.HttpStatusCode);
                }
            }
            return actual;
        }

        private async Task<IRestResult> SendAsync(IRestRequest request, Func<string, HttpStatusCode, IRestResult> onSuccess = null)
        {

            // When offline, no request is built or recorded, and callers see Offline rather than
            // Failed.
            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                Log.Info("No internet access. Cannot send request.");
                return RestResult.Offline;
            }

            HttpResponseMessage httpResponse = null;
            var httpRequest = new HttpRequestMessage(new HttpMethod(request.RequestMethod), request.Uri);
            // A blank or whitespace body sends no content, so such requests carry no JSON content
            // type.
            if (!string.IsNullOrWhiteSpace(request.Body))
            {
                httpRequest.Content = new StringContent(request.Body, Encoding.UTF8, "application/json");
            }

            // The constructor counts the declared Content-Length. When a subscriber is listening,
            // the length of the body bytes read below is then added to BytesSent.
            var call = new RestApiCall(httpRequest, _caller);
            if (CompletedCall != null)
            {
                var contentTask = httpRequest?.Content?.ReadAsByteArrayAsync();
                if (contentTask != null)
                {
                    var contentBytes = await contentTask;
                    call.BytesSent += contentBytes?.Length ?? 0;
                }
            }

            try
            {
                // A zero Timeout passes no per-request token, leaving only HttpClient's own
                // timeout. Otherwise a token that cancels after Timeout is passed, and its
                // cancellation surfaces as the OperationCanceledException caught below.
                if (request.Timeout != TimeSpan.Zero)
                {
                    httpResponse = await _httpClient.SendAsync(httpRequest, new CancellationTokenSource(request.Timeout).Token);
                }
                else
                {
                    httpResponse = await _httpClient.SendAsync(httpRequest);
                }
                call.EndTime = DateTimeOffset.Now;
                call.ResponseCode = httpResponse?.StatusCode;
                if (CompletedCall != null)
                {
                    var contentBytes = await httpResponse?.Content?.ReadAsByteArrayAsync();
                    call.BytesReceived = contentBytes?.Length ?? 0;
                }

                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseJson = await httpResponse.Content.ReadAsStringAsync();
                    // The callback builds the result from the body text and the status code. If it
                    // returns null, a plain success with the status code is used; both public
                    // callers pass a callback.
                    return onSuccess(responseJson, httpResponse.StatusCode) ?? RestResult.Success(httpResponse.StatusCode);
                }

                // A 401 during an active session ends the session when a token was held. With no
                // token, it requests a refresh instead. Either way, this request still returns a
                // failure.
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && _securityContextAccessor.IsActiveSession())
                {
                    if (!string.IsNullOrEmpty(_securityContextAccessor.Token))
                    {
                        Log.Info($"{nameof(EndSessionHttpStatusCode)}=[{EndSessionHttpStatusCode}] from uri=[{request.Uri}]");
                        _securityContextAccessor.MarkSessionEnded();
                    }
                    else
                    {
                        Log.Info($"Had no token while trying to call uri=[{request.Uri}]");
                        await _securityContextAccessor.RefreshToken();
                        // can't resend here, underlying request has been "used" and can't use again
                        // will need to resend from the source
                    }
                }

                // The caller's handler sees every non-success response, including allowed codes,
                // before the result is chosen.
                request.ErrorHandler?.Invoke(httpResponse);

                // Status codes the caller expects are logged as warnings and returned as Failed
                // without a Raygun breadcrumb. All other codes get debug logging of the body and a
                // breadcrumb, then fall through to the final Failed result.
                if (request.AllowedStatusCodes?.Contains(httpResponse.StatusCode) == true)
                {
                    Log.Warning($"[{request.RequestMethod}] body=[{request.Body}] to {request.Uri}");
                    Log.Warning($"StatusCode=[{httpResponse.StatusCode}] from uri=[{request.Uri}]");
                    return RestResult.Failed(httpResponse.StatusCode);
                }

                Log.Debug($"[{request.RequestMethod}] body=[{request.Body}] to {request.Uri}");
                Log.Debug($"StatusCode=[{httpResponse.StatusCode}] from uri=[{request.Uri}]");
                var responseBody = await httpResponse.Content.ReadAsStringAsync();
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    Log.Debug("responseBody=[" + responseBody + "]");
                }

                try
                {
                    RaygunClient.Current?.RecordBreadcrumb(new RaygunBreadcrumb()
                    {
                        Message = "RestClientUnsucessful",
                        Level = RaygunBreadcrumbLevel.Error,
                        Category = "RestClient",
                        CustomData = new Dictionary<string, object>() { { "SendRequest", $"[{httpResponse.StatusCode}][{request.RequestMethod}][{request.Uri}]" } }
                    });
                }
                catch (Exception e)
                {
                    Log.Verbose(e.ToString());
                }
            }
            catch (OperationCanceledException) // timeout
            {
                Log.Info($"TIMEOUT from uri=[{request.Uri}]");
            }
            catch (Exception e)
            {
                try
                {

                    RaygunClient.Current?.RecordBreadcrumb(new RaygunBreadcrumb()
                    {
                        Message = "RestClientUnsucessful",
                        Level = RaygunBreadcrumbLevel.Error,
                        Category = "RestClient",
                        CustomData = new Dictionary<string, object>() { { "RestException", $"[{e.GetType().Name}][{e.Message}][{request.Uri}][{request.Uri}]" } }
                    });
                }
                catch (Exception bce)
                {
                    Log.Verbose(bce.ToString());
                }
                Log.Info($"EXCEPTION from uri=[{request.Uri}][{e}]");
            }
            finally
            {
                // Runs after every sent request, including successes returned inside the try, so
                // CompletedCall sees each attempt that got past the connectivity check.
                Record(call);
            }

            // Carries the status code for error responses, and null when a timeout or exception
            // left no response.
            return RestResult.Failed(httpResponse?.StatusCode);
        }

        private void Record(RestApiCall call)
        {
            // An exception thrown by the subscriber propagates out of the finally block to the
            // caller.
            CompletedCall?.Invoke(call);
        }
    }
}
