using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IShippingDocument
    {
        /// <summary>
        /// Settable Guid, so the device can assign the identity before syncing.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// The date that the associated driver log entry refers to.
        /// </summary>
        DateTime DriverLogDutyDate { get; set; }

        /// <summary>
        /// The time the shipping document was changed on the driver's mobile device.
        /// </summary>
        DateTimeOffset CreationTimestamp { get; set; }

        /// <summary>
        /// Shipping Documents change thus this is the comma-delimited string of them
        /// </summary>
        string Documents { get; set; }

        /// <summary>
        /// The driver the document belongs to. DriverLogDutyDate has no offset, so it names a
        /// calendar day.
        /// </summary>
        int OperatorId { get; set; }
    }
}
