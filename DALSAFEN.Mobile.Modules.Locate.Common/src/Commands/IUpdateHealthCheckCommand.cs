/*
 * Command carrying a health check snapshot, which is itself a full device status.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface IUpdateHealthCheckCommand : ICommand
    {
        IHealthCheck Health { get; }
    }
}
