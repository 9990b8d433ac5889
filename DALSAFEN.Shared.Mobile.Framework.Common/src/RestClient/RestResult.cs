/*
 * Result types for REST calls in non-generic and generic form. Each is created only through static
 * factories that pick a private subclass for offline, failed or successful outcomes. Status codes
 * are optional, and offline results carry none.
 */
using System.Net;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
    public abstract class RestResult : IRestResult
    {
        /// <summary>
        /// Offline is a property that returns a new object on each read. It sets no status code, so
        /// HttpStatusCode stays null.
        /// </summary>
        public static IRestResult Offline => new OfflineResult();
        /// <summary>
        /// These object initializers can set HttpStatusCode despite its private setter, because
        /// nested classes can reach the outer class's private members.
        /// </summary>
        public static IRestResult Failed(HttpStatusCode? code) => new UnsuccessfulResult { HttpStatusCode = code };
        public static IRestResult Success(HttpStatusCode? code) => new SuccessResult { HttpStatusCode = code };

        public virtual bool IsOffine => false;
        public virtual bool IsSuccessful => false;
        public HttpStatusCode? HttpStatusCode { get; private set; }

        protected RestResult() { }

        private class OfflineResult : RestResult
        {
            public override bool IsOffine => true;
        }

        private class UnsuccessfulResult : RestResult
        {
        }

        private class SuccessResult : RestResult
        {
            public override bool IsSuccessful => true;
        }
    }

    public abstract class RestResult<T> : IRestResult<T>
    {
        public static IRestResult<T> Offline => new OfflineResult();
        /// <summary>
        /// Failed and Offline leave Result at default(T); only Success overrides it with the given
        /// value.
        /// </summary>
        public static IRestResult<T> Failed(HttpStatusCode? code) => new UnsuccessfulResult { HttpStatusCode = code };
        public static IRestResult<T> Success(T result, HttpStatusCode? code) => new SuccessObjectResult(result) { HttpStatusCode = code };
        public virtual bool IsOffine => false;
        public virtual bool IsSuccessful => false;
        public virtual T Result => default(T);
        public HttpStatusCode? HttpStatusCode { get; private set; }

        protected RestResult() { }

        private class OfflineResult : RestResult<T>
        {
            public override bool IsOffine => true;
        }

        private class UnsuccessfulResult : RestResult<T>
        {
        }

        /// <summary>
        /// Result is overridden by a get-only auto-property that is assigned in the constructor.
        /// </summary>
        private class SuccessObjectResult : RestResult<T>
        {
            public override bool IsSuccessful => true;
            public override T Result { get; }
            public SuccessObjectResult(T result)
            {
                Result = result;
            }
        }
    }
}
