/*
 * Command data holding a settable operator id and an accepted flag; it declares no behaviour.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public class AcceptPrivacyPolicyByOperatorIdCommand : ICommand
    {
        public int OperatorId { get; set; }
        public bool Accepted { get; set; }
    }
}
