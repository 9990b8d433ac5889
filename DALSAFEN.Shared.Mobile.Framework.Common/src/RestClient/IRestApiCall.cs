/*
 * Record of one REST call: the URL and HTTP method, start and end times, and bytes sent and
 * received. It also holds the caller name and the response status code, which is nullable when no
 * code is recorded.
 */
using System;
using System.Net;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
    public interface IRestApiCall
    {
        string URL { get; }
        string HttpMethod { get; }
        DateTimeOffset StartTime { get; }
        DateTimeOffset EndTime { get; }
        long BytesSent { get; }
        long BytesReceived { get; }
        string Caller { get; }
        HttpStatusCode? ResponseCode { get; }
    }
}
