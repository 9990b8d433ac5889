/*
 * Mutable description of one HTTP call: method name, address, body, timeout, headers, status codes
 * to accept, and callbacks for error responses and for the request itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
    public class RestRequest : IRestRequest
    {
        public string RequestMethod { get; set; }
        public Uri Uri { get; set; }
        public string Body { get; set; }
        public TimeSpan Timeout { get; set; }
        public IEnumerable<HttpStatusCode> AllowedStatusCodes { get; set; }
        public Action<HttpResponseMessage> ErrorHandler { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public Action<IRestRequest> Handler { get; set; }
    }
}
