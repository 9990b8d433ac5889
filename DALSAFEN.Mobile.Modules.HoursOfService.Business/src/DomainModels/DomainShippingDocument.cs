using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    /// <summary>
    /// One shipping document number of a duty day.
    /// </summary>
    internal class DomainShippingDocument : IShippingDocument
    {
        public Guid Id { get; set; }
        public DateTime DriverLogDutyDate { get; set; }
        public DateTimeOffset CreationTimestamp { get; set; }
        public string Documents { get; set; }
        public int OperatorId { get; set; }
    }
}
