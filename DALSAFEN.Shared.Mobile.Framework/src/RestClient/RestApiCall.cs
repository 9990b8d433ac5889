/*
 * Plain record of one backend call's URL, method, timing, byte counts and status. RestClient fills
 * it in and hands it to its CompletedCall subscriber.
 */
using System;
using System.Net;
using System.Net.Http;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Shared.Mobile.Framework.RestClient
{
    /// <summary>
    /// Stats about a call to a backend service
    /// </summary>
    public class RestApiCall : IRestApiCall
    {
        public string URL { get; set; }

        public string HttpMethod { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public virtual long BytesSent { get; set; }

        public virtual long BytesReceived { get; set; }

        public string Caller { get; set; }

        public HttpStatusCode? ResponseCode { get; set; }

        public RestApiCall()
        {

        }

        /// <summary>
        /// Captures the URL, method, start time and declared body length up front. EndTime,
        /// ResponseCode and BytesReceived are left for the caller to set once the response arrives.
        /// </summary>
        public RestApiCall(HttpRequestMessage request, string caller = null)
        {
            URL = request.RequestUri.ToString();
            HttpMethod = request.Method.ToString();
            StartTime = DateTimeOffset.Now;
            // A request with no content, or with no declared Content-Length, starts at 0 bytes
            // sent.
            BytesSent = request?.Content?.Headers?.ContentLength ?? 0L;
            Caller = caller;
        }
    }
}
