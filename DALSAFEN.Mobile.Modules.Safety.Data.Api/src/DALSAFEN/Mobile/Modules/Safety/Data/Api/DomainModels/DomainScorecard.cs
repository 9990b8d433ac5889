/*
 * Carries an operator's safety scorecard behind IScoreCard, including the nullable rank, score and
 * miles, the period covered and when it was last updated, with no logic of its own.
 */
using System;

using DALSAFEN.Mobile.Modules.Safety.Common.Models;

namespace DALSAFEN.Mobile.Modules.Safety.Data.Api.DomainModels
{
    internal class DomainScorecard : IScoreCard
    {
        public string OperatorName { get; set; }
        public int? OperatorRank { get; set; }
        public int? TotalOperatorCount { get; set; }
        public int? OperatorScore { get; set; }
        public string CompanyName { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        /// <summary>
        /// Unlike the DateTimeOffset values above, the nullable members can be left empty when the
        /// data lacks them.
        /// </summary>
        public DateTimeOffset LastUpdated_UTC { get; set; }

        public double? MilesDriven { get; set; }
    }
}
