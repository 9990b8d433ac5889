using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Interface for a model which is sent From the
    /// Device to the Office and which affects a driver log (driver
    /// edit request, time/distance assignment, shipping doc number)
    /// 
    /// All of these are of "request" type and thus contain comments,
    /// timestamps for Requested, Acknowledged, Received, Approved,
    /// Rejected, etc
    /// </summary>
    public interface IOfficeRequest : IAffectsMultipleLogDates
    {
        /// <summary>
        /// Each lifecycle timestamp below is nullable and stays null until that step happens. The
        /// non-null fields show how far the request has gone.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Time that the request was submitted by driver or manager
        /// </summary>
        System.DateTimeOffset? RequestedOn { get; set; }

        /// <summary>
        /// Username of person who submitted the request
        /// </summary>
        string RequestedBy { get; set; }

        /// <summary>
        /// Time this request applies from. Used for filtering them.
        /// </summary>
        System.DateTimeOffset? LogStartedOn { get; set; }

        /// <summary>
        /// Time the request record was first downloaded from
        /// the office by the device
        /// </summary>
        System.DateTimeOffset? ReceivedOn { get; set; }

        /// <summary>
        /// Time the driver/device put the request on their log
        /// </summary>
        System.DateTimeOffset? AcknowledgedOn { get; set; }

        /// <summary>
        /// Time the request was approved (either by driver themselves or by an office user)
        /// </summary>
        System.DateTimeOffset? ApprovedOn { get; set; }

        /// <summary>
        /// Time the request was rejected (either by driver themselves or by an office user)
        /// </summary>
        System.DateTimeOffset? RejectedOn { get; set; }

        /// <summary>
        /// The driver whose log the request affects, which is not necessarily RequestedBy.
        /// </summary>
        int OperatorId { get; set; }
    }
}
