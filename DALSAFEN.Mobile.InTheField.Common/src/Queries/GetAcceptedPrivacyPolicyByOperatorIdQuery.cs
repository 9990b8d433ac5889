/*
 * A query whose only data is a settable integer operator id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.InTheField.Common.Queries
{
    public class GetAcceptedPrivacyPolicyByOperatorIdQuery : IQuery
    {
        public int OperatorId { get; set; }
    }
}
