using System;

using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class OnlineBaseOfficeRequestUpdateCommandHandler
    {
        /// <remarks>
        /// This property doesn't obviously only apply to office requests,
        /// but it is conveinent to have a helpful/readable log more specific
        /// to office requests.
        /// </remarks>
        protected string OfficeRequestType { get; set; }

        /// <summary>
        /// Compares the timestamps on the given <see cref="IOfficeRequest"/> and
        /// the one returned in the <see cref="IOfficeRequest"/> response and returns
        /// an appropriate <see cref="IOnlineResult"/> status.
        /// </summary>
        /// <remarks>
        /// This will mostly be sufficient, but should be considered a temporary safety
        /// check and not relied upon in the long run.  There is on-going discussion
        /// between mobile and backend devs on ways to ensure updates from legacy
        /// clients are processed properly and without regression.
        /// A couple options have already been identified: have the server
        /// ignore updates if the request timestamp is not different from the status quo
        /// (this would mean all requests would have to have timestamps and that the client
        /// would transmit DateTimeOffsets with a precision of seconds), or perhaps we can
        /// soon add alternative versions of the granular office update endpoints removing the current
        /// need to use the composite request.
        /// </remarks>
        internal IOnlineResult ValidateResponse(IOfficeRequest request, IOfficeRequest response)
        {
            // A null response counts as failure before any field is read, which keeps the
            // comparisons below safe.
            if (response == null)
            {
                return OnlineResult.Failed;
            }
            else if (request.ApprovedOn == null
                && response.ApprovedOn == null
                && request.RejectedOn != null
                && response.RejectedOn != null)
            {
                // success case
                return OnlineResult.Success();
            }
            else if (request.ApprovedOn != null
                && response.ApprovedOn == null
                && request.RejectedOn == null
                && response.RejectedOn != null)
            {
                // The server recorded a rejection where the driver approved; the server's copy
                // goes back to the caller in Result.
                return new FailedWithDetails()
                {
                    Result = response
                };
            }
            else if (!CompareTimestamps(request.ApprovedOn, response.ApprovedOn) 
                || !CompareTimestamps(request.RejectedOn, response.RejectedOn))
            {
                // Reached when approval or rejection differs by a second or more, or when one side
                // has a timestamp and the other does not.
                Log.Warning($"Server rejected update of {this.OfficeRequestType} {request.Id}: "
                    + $"Local approvedOn / RejectedOn = {request.ApprovedOn} / {request.RejectedOn} "
                    + $"Remote approvedOn / RejectedOn = {response?.ApprovedOn} / {response?.RejectedOn}");
                return OnlineResult.Failed;
            }

            // Reached when both timestamps agree within one second, including when both are null
            // on each side.
            return OnlineResult.Success();
        }

        /// <summary>
        /// Returns true when both values are null, or when both are set and less than one second
        /// apart. For example, 10:00:00.2 and 10:00:00.9 match, but 10:00:00 and 10:00:01 do not.
        /// Returns false when only one is set.
        /// </summary>
        private bool CompareTimestamps(DateTimeOffset? a, DateTimeOffset? b)
        {
            if (a != null && b != null )
            {
                // The value returned from the backend will likely be slightly
                // different since it's getting populated during a server response
                // and we can't know when it was actually entered... allow a
                // precision of 1 second
                return Math.Abs((a.Value - b.Value).TotalSeconds) < 1;
            }
            else if (a != b)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Failure result that carries the server's office request so the caller can show what the
        /// server holds.
        /// </summary>
        private class FailedWithDetails : IOnlineResult
        {
            public object Result { get; set; }
            public bool IsOffine => false;

            public bool IsSuccessful => false;
        }
    }
}
