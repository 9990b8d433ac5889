/*
 * Stored form of a combined scorecard, serialized as JSON by the property storage and matched by
 * operator ID and date range.
 */
namespace DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.DomainModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
    using DALSAFEN.Mobile.Modules.Safety.Common.Models;

    internal class DomainCombinedScoreCard : ICombinedScoreCard
    {
        /// <summary>
        /// The full type name, used as the application properties key for the whole list.
        /// </summary>
        internal static readonly string PropertyKey = 
            $"{typeof(DomainCombinedScoreCard).FullName}";

        public IEnumerable<INamedCount> Infractions => DomainInfractions?.Cast<INamedCount>();
        public IEnumerable<INamedCount> MonthlyScores => DomainMonthlyScores?.Cast<INamedCount>();

        public int? OperatorRank { get; set; }
        public int? TotalOperatorCount { get; set; }
        public int? OperatorScore { get; set; }
        public double? MilesDriven { get; set; }
        public DateTimeOffset LastUpdated_UTC { get; set; }
        public DateRange DateRange { get; set; }
        public int OperatorId { get; set; }

        /// <summary>
        /// A concrete element type, so the JSON reader can create the items. Infractions and
        /// MonthlyScores expose these as INamedCount and are null when these are null.
        /// </summary>
        public IEnumerable<DomainNamedCount> DomainInfractions { get; set; }
        public IEnumerable<DomainNamedCount> DomainMonthlyScores { get; set; }
    }
}
