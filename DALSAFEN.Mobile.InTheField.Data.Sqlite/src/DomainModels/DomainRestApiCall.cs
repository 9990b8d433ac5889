/*
 * Row shape for one recorded REST API call, also usable as an IRestApiCall. The nullable status
 * code is stored in a short column because the enum property is left out of the table.
 */
using System;
using System.Net;

using SQLite;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels
{
    internal class DomainRestApiCall : IRestApiCall
    {
        public int Id { get; set; }

        public short ResponseCodeShort { get; set; }
        public string URL { get; set; }
        public string HttpMethod { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public long BytesSent { get; set; }
        public long BytesReceived { get; set; }
        public string Caller { get; set; }

        public DomainRestApiCall() { }

        /// <summary>
        /// For example, 404 stores 404 and reads back as NotFound; null stores 0 and reads back as
        /// status 0, not null.
        /// </summary>
        [Ignore]
        public HttpStatusCode? ResponseCode
        {
            get { return (HttpStatusCode)ResponseCodeShort; }
            set { ResponseCodeShort = (short)(value ?? 0); }
        }

        /// <summary>
        /// Copies every field except Id.
        /// </summary>
        public DomainRestApiCall(IRestApiCall source)
        {
            URL = source.URL;
            HttpMethod = source.HttpMethod;
            StartTime = source.StartTime;
            EndTime = source.EndTime;
            BytesReceived = source.BytesReceived;
            BytesSent = source.BytesSent;
            Caller = source.Caller;
            ResponseCode = source.ResponseCode;
        }
    }
}
