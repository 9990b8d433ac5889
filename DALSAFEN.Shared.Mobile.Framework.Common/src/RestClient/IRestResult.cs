/*
 * REST outcome with offline and success flags and a nullable status code, plus a typed variant
 * that also exposes the result.
 */
using System.Net;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
    public interface IRestResult
    {
        bool IsOffine { get; }
        bool IsSuccessful { get; }
        HttpStatusCode? HttpStatusCode { get; }
    }

    public interface IRestResult<T> : IRestResult
    {
        T Result { get; }
    }
}
