/*
 * An ICommand with no properties, so a handler receives nothing but its type.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public class AcceptPrivacyPolicyCommand : ICommand
    {
    }
}
