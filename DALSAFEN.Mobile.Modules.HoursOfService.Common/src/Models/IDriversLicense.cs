using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IDriversLicense
    {
        int Id { get; }

        int OperatorId { get; }

        /// <summary>
        /// Corresponds to one of:
        /// Commercial Drivers License
        /// Non-Commercial Drivers License
        /// Provisional Drivers License
        /// </summary>
        int TypeId { get; }

        string Number { get; }

        string State { get; }

        /// <summary>
        /// A DateTime with no offset, so compare it against a date and not against a DateTimeOffset
        /// instant.
        /// </summary>
        DateTime ExpirationDate { get; }

        /// <summary>
        /// Several licenses may exist for one OperatorId, and this flag marks the one in force.
        /// </summary>
        bool IsCurrent { get; }
    }
}
