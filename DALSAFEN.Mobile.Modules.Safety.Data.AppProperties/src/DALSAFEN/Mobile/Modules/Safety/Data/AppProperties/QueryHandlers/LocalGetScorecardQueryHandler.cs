using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.AppPropertyStorage;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.DomainModels;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Mobile.Modules.Safety.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.QueryHandlers
{
    internal class LocalGetScorecardQueryHandler : 
        ILocalQueryHandler<IGetSafetyScoreByUserQuery, ICombinedScoreCard>
    {
        /// <summary>
        /// Returns a completed task holding null when nothing is stored, the stored text cannot be
        /// parsed, or no card matches both the user ID and the date range.
        /// </summary>
        public Task<ICombinedScoreCard> HandleAsync(IGetSafetyScoreByUserQuery query)
        {
            //Filter the stored values for one with a user ID and date range that match the values in the query
            var data = CombinedScoreCard_AppProperty.LoadData()?
                .FirstOrDefault(card => 
                    card.OperatorId == query.UserID
                    && card.DateRange == query.DateRange
                );

            return Task.FromResult<ICombinedScoreCard>(data);
        }
    }
}
