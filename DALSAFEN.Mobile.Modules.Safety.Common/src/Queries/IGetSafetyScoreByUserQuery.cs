using System;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Safety.Common.Queries
{
    /// <summary>
    /// Asks for the user's score card over [StartingOn, EndingOn]; DateRange names the period the
    /// window was computed from, and keys the cached card.
    /// </summary>
    public interface IGetSafetyScoreByUserQuery : IQuery, IHaveUserIdQuery
    {
        DateTime StartingOn { get; }
        DateTime EndingOn { get; }
        DateRange DateRange { get; }
    }
}
