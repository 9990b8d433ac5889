/*
 * Description of an HTTP request: method, URI, body and timeout. It also lists the status codes to
 * accept, gives an error handler that receives the HttpResponseMessage, and holds the request
 * headers as name and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
    public interface IRestRequest
    {
        string RequestMethod { get; }
        Uri Uri { get; }
        string Body { get; }
        TimeSpan Timeout { get; }
        IEnumerable<HttpStatusCode> AllowedStatusCodes { get; }
        Action<HttpResponseMessage> ErrorHandler { get; }
        IDictionary<string, string> Headers { get; }
    }
}
