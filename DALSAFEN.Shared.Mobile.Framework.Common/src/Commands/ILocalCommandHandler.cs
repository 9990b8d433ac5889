/*
 * Contract for a handler that runs a command of type TCommand locally and returns no result.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
	public interface ILocalCommandHandler<TCommand> : ICommandHandler where TCommand : ICommand
    {
        Task HandleAsync(TCommand command);
    }
}
