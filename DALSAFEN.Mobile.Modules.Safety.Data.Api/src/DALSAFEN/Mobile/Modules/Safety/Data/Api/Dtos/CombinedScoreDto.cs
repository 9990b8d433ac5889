/*
 * Receives the combined safety scorecard JSON and exposes it through ICombinedScoreCard. The raw
 * monthly-score and infraction lists are projected on demand into label/count pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Mobile.Modules.Safety.Data.Api.DomainModels;

namespace DALSAFEN.Mobile.Modules.Safety.Data.Api.Dtos
{
    internal class CombinedScoreDto : ICombinedScoreCard
    {
        public int? OperatorRank { get; set; }
        public int? OperatorScore { get; set; }
        public int? TotalOperatorCount { get; set; }
        public double? MilesDriven { get; set; }

        public List<InfractionDto> SafetyInfractionEventTypes { get; set; }
        public List<MonthlyScoreDto> SafetyInfractionMonthlyScores { get; set; }
        public DateTimeOffset LastUpdated_UTC { get; set; }

        /// <summary>
        /// Yields null when the list is null. The projection is lazy, so each enumeration builds
        /// new DomainNamedCount objects. The label is the month number as text and the int score
        /// widens to double, so Month 3 with Score 87 gives ("3", 87.0).
        /// </summary>
        public IEnumerable<INamedCount> MonthlyScores =>
            SafetyInfractionMonthlyScores?.Select(item => new DomainNamedCount
            {
                DisplayName = item.Month.ToString(),
                Count = item.Score,
            });

        /// <summary>
        /// Same lazy, null-propagating projection, e.g. EventType "Speeding" with 4 events gives
        /// ("Speeding", 4.0).
        /// </summary>
        public IEnumerable<INamedCount> Infractions =>
            SafetyInfractionEventTypes?.Select(item => new DomainNamedCount
            {
                DisplayName = item.EventType,
                Count = item.NumberOfEvents
            });
    }

    internal class InfractionDto
    {
        public string EventType { get; set; }
        public int NumberOfEvents { get; set; }
    }

    internal class MonthlyScoreDto
    {
        public int Month { get; set; }
        public int Score { get; set; }
    }
}
