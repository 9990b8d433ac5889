/*
 * Contract for a handler that runs a command of type TCommand online and reports the outcome as an
 * IOnlineResult.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    public interface IOnlineCommandHandler<TCommand> : ICommandHandler where TCommand : ICommand
    {
        Task<IOnlineResult> HandleAsync(TCommand command);
    }
}
