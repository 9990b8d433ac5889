/*
 * An empty ICommand: it has no properties, so it passes no data.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.InTheField.Common.Commands
{
    public class EndSessionCommand : ICommand
    {
    }
}
