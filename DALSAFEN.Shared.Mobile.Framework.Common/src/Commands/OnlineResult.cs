/*
 * Supplies the standard IOnlineResult values through private nested subclasses that each override
 * only the members they change. The base defaults are IsOffine false, IsSuccessful false and
 * Result null. Callers obtain results through Offline, Failed and Success.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    public abstract class OnlineResult : IOnlineResult
    {
        private class OfflineResult : OnlineResult
        {
            public override bool IsOffine => true;
        }

        private class UnsuccessfulResult : OnlineResult
        {
        }

        private class SuccessfulResult : OnlineResult
        {
            public SuccessfulResult(object result = null)
            {
                Result = result;
            }

            public override bool IsSuccessful => true;
            public override object Result { get; }
        }

        /// <summary>
        /// Offline and Failed build a new instance on every read, so compare results by their
        /// flags, never by reference.
        /// </summary>
        public static IOnlineResult Offline => new OfflineResult();
        public static IOnlineResult Failed => new UnsuccessfulResult();

        /// <summary>
        /// Success(42) yields IsSuccessful true, IsOffine false and Result 42; with no argument
        /// Result is null.
        /// </summary>
        public static IOnlineResult Success(object result = null)
        {
            return new SuccessfulResult(result);
        }

        public virtual bool IsOffine => false;
        public virtual bool IsSuccessful => false;
        public virtual object Result => null;
    }
}
