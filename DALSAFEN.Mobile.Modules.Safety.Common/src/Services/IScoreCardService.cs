using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;

namespace DALSAFEN.Mobile.Modules.Safety.Common.Services
{
    /// <summary>
    /// The operator's score cards by period, read from the local cache while fresh and fetched
    /// online otherwise. Results are null when there is no card for the period.
    /// </summary>
    public interface IScoreCardService
    {
        /// <summary>
        /// Fetches and caches the cards of every period.
        /// </summary>
        Task DownloadAsync();
        Task<IEnumerable<INamedCount>> GetSafetyScoreEventsAsync(DateRange range);
        Task<IEnumerable<INamedCount>> GetSafetyScoreTrendingAsync(DateRange range);
        Task<IScoreCard> GetScoreCardAsync(DateRange range);
        Task<bool> CheckIfScoreCardExists();
    }
}
