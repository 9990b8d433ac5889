using System;

namespace DALSAFEN.Mobile.Modules.Safety.Common.Models
{
    /// <summary>
    /// An operator's safety standing over one period; the numbers stay null when the service
    /// leaves them out. LastUpdated_UTC is when the card was fetched.
    /// </summary>
    public interface IScoreCard
    {
        int? OperatorRank { get; }
        int? TotalOperatorCount { get; }
        int? OperatorScore { get; }
        double? MilesDriven { get; }
        DateTimeOffset LastUpdated_UTC { get; }
    }
}
