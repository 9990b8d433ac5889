using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Safety.Common.Models
{
    /// <summary>
    /// A score card together with its infractions by type and its scores by month.
    /// </summary>
    public interface ICombinedScoreCard : IScoreCard
    {
        IEnumerable<INamedCount> Infractions { get; }
        IEnumerable<INamedCount> MonthlyScores { get; }
    }
}
