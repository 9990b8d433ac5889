/*
 * Factory for IOnlineResult<T> values in four states: offline, success, failure and unauthorized.
 * Only the success state carries a value; the others return default(T).
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public abstract class OnlineResult<T>
    {
        /// <summary>
        /// These are properties, so every read builds a fresh object. Compare results by their
        /// flags, not by reference.
        /// </summary>
        public static IOnlineResult<T> Offline => new OfflineResult();
        public static IOnlineResult<T> Success(T value) => new ConnectedResult(value);
        public static IOnlineResult<T> Failed => new FailedResult();
        public static IOnlineResult<T> Unauthorized => new UnauthorizedResult();

        /// <summary>
        /// The protected constructor blocks direct creation. The nested classes implement the
        /// interface directly rather than deriving from this class.
        /// </summary>
        protected OnlineResult() { }

        private class OfflineResult : IOnlineResult<T>
        {
            public bool IsUnauthorized => false;
            public bool IsOffine => true;
            public bool IsSuccessful => false;
            public T Result => default(T);
        }

        private class UnauthorizedResult : IOnlineResult<T>
        {
            public bool IsUnauthorized => true;
            public bool IsOffine => false;
            public bool IsSuccessful => false;
            public T Result => default(T);
        }

        private class FailedResult : IOnlineResult<T>
        {
            public bool IsUnauthorized => false;
            public bool IsOffine => false;
            public bool IsSuccessful => false;
            public T Result => default(T);
        }

        /// <summary>
        /// This is the only state with IsSuccessful true. Result can still be null if Success was
        /// given null.
        /// </summary>
        private class ConnectedResult : IOnlineResult<T>
        {
            public bool IsUnauthorized => false;
            public bool IsOffine => false;
            public bool IsSuccessful => true;
            public T Result { get; private set; }

            public ConnectedResult(T value)
            {
                Result = value;
            }
        }
    }
}
