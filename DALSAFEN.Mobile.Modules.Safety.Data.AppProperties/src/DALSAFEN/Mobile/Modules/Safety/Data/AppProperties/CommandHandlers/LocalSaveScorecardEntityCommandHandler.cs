/*
 * Adds or replaces one operator's scorecard for one date range in local storage. SaveEntityAsync
 * loads every stored card and picks out the queried user's cards. It drops that user's card for
 * the same date range and appends a fresh copy built from the response. It then saves the other
 * users' cards followed by this user's. If either argument is null, nothing is written.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.DomainModels;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Mobile.Modules.Safety.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.AppPropertyStorage;
using System.Linq;

namespace DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.CommandHandlers
{
    internal class LocalSaveScorecardEntityCommandHandler : ISaveEntityCommandHandler<IGetSafetyScoreByUserQuery, ICombinedScoreCard>
    {
        public async Task SaveEntityAsync(IGetSafetyScoreByUserQuery originalQuery, ICombinedScoreCard response)
        {

            if(originalQuery != null && response != null)
            {
                var allData = CombinedScoreCard_AppProperty
                    .LoadData()?
                    .AsEnumerable()
                    ?? new DomainCombinedScoreCard[0];
                // These queries are deferred: existingData and the Select projections below are
                // only enumerated when SaveDataAsync serializes the result.
                var existingData = allData
                    .Where(card =>
                        card.OperatorId == originalQuery.UserID
                    );

                var newCopy = new DomainCombinedScoreCard()
                {
                    DateRange = originalQuery?.DateRange ?? default,
                    DomainInfractions = response?.Infractions?.Select(original => new DomainNamedCount(original)),
                    DomainMonthlyScores = response?.MonthlyScores?.Select(original => new DomainNamedCount(original)),
                    LastUpdated_UTC = response?.LastUpdated_UTC ?? DateTimeOffset.Now,
                    MilesDriven = response?.MilesDriven,
                    OperatorId = originalQuery?.UserID ?? default,
                    OperatorRank = response?.OperatorRank,
                    OperatorScore = response?.OperatorScore,
                    TotalOperatorCount = response?.TotalOperatorCount,
                };

                // Example: user 7 has stored cards for ranges A and B, and the query is for A. The
                // saved list is the other users' cards, then 7's B card, then the new A card.
                if (existingData.Any(card => card.DateRange == originalQuery.DateRange))
                { 
                    //Remove the existing copy...
                    existingData = existingData.Except(existingData.Where(card => card.DateRange == originalQuery.DateRange));
                }

                existingData = existingData.Concat(new[] { newCopy });

                await CombinedScoreCard_AppProperty.SaveDataAsync(
                    allData.Where(card => card.OperatorId != originalQuery.UserID).Concat(existingData));
            }
        }
    }
}
