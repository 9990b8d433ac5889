/*
 * Command interface that carries one IInstallationInfo to be saved.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    public interface ISaveInstallationInformationCommand : ICommand
    {
        IInstallationInfo Info { get; }
    }
}
