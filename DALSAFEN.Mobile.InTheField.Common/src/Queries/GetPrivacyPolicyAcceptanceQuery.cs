/*
 * A query with no properties; callers pass nothing beyond its type.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.InTheField.Common.Queries
{
    public class GetPrivacyPolicyAcceptanceQuery : IQuery
    {
    }
}
